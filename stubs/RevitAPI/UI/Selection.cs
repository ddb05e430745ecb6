// Plain stand-in for the Revit API (the host program), not Revit: the selection of a document's window. The stand-in
// has no user: a pick takes, in order, the selected elements (or their faces) that the pick's filter allows, and is
// cancelled when there is none.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, Face }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public partial class Selection
    {
        private readonly Document m_Document;
        private List<ElementId> m_Ids = new List<ElementId>();

        internal Selection(Document document) { m_Document = document; }

        public void SetElementIds(ICollection<ElementId> elementIds) { m_Ids = elementIds.ToList(); }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, string.Empty);

        /// <summary>
        /// statusPrompt is ignored here; Revit shows it in the status bar while the user picks.
        /// </summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            Reference picked = Picks(objectType, selectionFilter).FirstOrDefault();
            if (picked == null)
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
            return picked;
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            List<Reference> picked = Picks(objectType, selectionFilter).ToList();
            if (picked.Count == 0)
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
            return picked;
        }

        private IEnumerable<Reference> Picks(ObjectType objectType, ISelectionFilter filter)
        {
            if (objectType == ObjectType.Nothing)
                yield break;
            foreach (Element element in m_Ids.Select(m_Document.GetElement).Where(e => e != null && filter.AllowElement(e)))
            {
                if (objectType != ObjectType.Face)
                {
                    Reference reference = new Reference(element);
                    if (filter.AllowReference(reference, null))
                        yield return reference;
                    continue;
                }
                GeometryElement geometry = element.get_Geometry(new Options { ComputeReferences = true });
                foreach (PlanarFace face in (geometry ?? Enumerable.Empty<GeometryObject>()).OfType<Solid>().SelectMany(s => s.m_Faces))
                    if (filter.AllowReference(face.Reference, face.Origin))
                        yield return face.Reference;
            }
        }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        private Autodesk.Revit.UI.Selection.Selection m_Selection;
        public Autodesk.Revit.UI.Selection.Selection Selection => m_Selection ?? (m_Selection = new Autodesk.Revit.UI.Selection.Selection(Document));
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class OperationCanceledException : System.Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public partial class Selection
    {
        // a point of the active view's work plane: the stand-in's user takes its origin
        public XYZ PickPoint(string statusPrompt)
        {
            SketchPlane workPlane = m_Document.ActiveView?.SketchPlane;
            if (workPlane == null)
                throw new System.InvalidOperationException("The view has no work plane to pick a point on.");
            return workPlane.GetPlane().Origin;
        }
    }
}
