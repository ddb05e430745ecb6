/*
 * Represents a triangle as three vertex indices, and a mesh as a private list of such triangles.
 * The mesh can only add triangles, one per call, storing the indices exactly as given.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

class _treug_
{
    private int iV1;
    private int iV2;
    private int iV3;
    public _treug_(int v1, int v2, int v3) 
    {
        iV1 = v1;
        iV2 = v2;
        iV3 = v3;
    }

    /// <summary>
    /// The index is 1-based, from 1 to 3. Any other value returns 0, which cannot be told apart
    /// from a stored vertex index of 0.
    /// </summary>
    public int getVertex(int i)
    {
        switch (i)
        {
            case 1:
                return iV1;
            case 2:
                return iV2;
            case 3:
                return iV3;
            default:
                return 0;
        }
    }
}

class TTreugMesh
{
    private List<_treug_> lstsTreug;
    public TTreugMesh()
    {
        lstsTreug = new List<_treug_>();
    }
    
    public void AddTreug(int v1, int v2, int v3)
    {
        lstsTreug.Add(new _treug_(v1, v2, v3));
    }
}
