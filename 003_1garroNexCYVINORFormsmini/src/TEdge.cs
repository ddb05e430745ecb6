/*
 * Holds the two endpoints of an edge. ClassifyPoint compares a point with them by object identity,
 * not by coordinates, and returns 0 for the start instance, 1 for the end instance and 3 for
 * anything else.
 */
using Autodesk.Revit.DB;


class TEdge
{
    private XYZ EdgeStart;
    private XYZ EdgeEnd;
    public TEdge(XYZ iEdgeStart, XYZ iEdgeEnd)
    {
        EdgeStart = iEdgeStart;
        EdgeEnd = iEdgeEnd;
        
    }
   public XYZ getStart()
    {
        return EdgeStart;
    }
   public XYZ getEnd()
    {
        return EdgeEnd;
    }
   
   public int ClassifyPoint(XYZ p)
    {
        // The casts to object force a reference comparison, so a different XYZ with equal
        // coordinates gives 3.
        if ((object)EdgeStart == (object)p) return 0;
        if ((object)EdgeEnd == (object)p) return 1;
        return 3;
    }


}
