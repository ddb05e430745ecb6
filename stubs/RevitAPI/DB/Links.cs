// Plain stand-in for the Revit API (the host program), not Revit: linked models (their types, instances and file
// references) and the references of linked elements.
using System;

namespace Autodesk.Revit.DB
{
    public partial class ModelPath
    {
        internal ModelPath(string path) { Path = path; }
        internal string Path { get; }
    }

    public static partial class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    }

    public partial class ExternalFileReference
    {
        private readonly ModelPath m_Path;
        internal ExternalFileReference(string path) { m_Path = new ModelPath(path); }
        public ModelPath GetAbsolutePath() => m_Path;
    }

    // the type of a linked model, naming its file
    public partial class RevitLinkType : ElementType
    {
        internal string m_PathName;
    }

    public partial class Element
    {
        public ExternalFileReference GetExternalFileReference()
        {
            RevitLinkType link = this as RevitLinkType;
            if (link == null)
                throw new InvalidOperationException("The element is not an external file reference.");
            return new ExternalFileReference(link.m_PathName);
        }
    }

    public partial class Instance : Element { }

    public partial class RevitLinkInstance : Instance { }

    public partial class Reference
    {
        // the reference of a linked element, as one of the link's document
        public Reference CreateReferenceInLink() => new Reference(ElementId) { m_Object = m_Object, ElementReferenceType = ElementReferenceType };

        private Reference(ElementId elementId) { ElementId = elementId; }
    }
}
