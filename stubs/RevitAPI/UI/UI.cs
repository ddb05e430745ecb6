// Plain stand-in for the Revit API (the host program), not Revit: the user interface side of a session.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Only Failed and Succeeded exist in this stub, whereas Revit's Result also has Cancelled.
    /// </summary>
    public enum Result { Failed = -1, Succeeded = 0 }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document; }

        public Document Document { get; }

        internal UIApplication m_Application;

        public View ActiveView
        {
            get { return Document.ActiveView; }
            set
            {
                Document.ActiveView = value;
                m_Application?.OnViewActivated();
            }
        }
    }

    public partial class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; s_Session = this; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName)) { m_Application = this };
            return ActiveUIDocument;
        }

        internal void OnViewActivated()
        {
            ViewActivated?.Invoke(this, new Autodesk.Revit.UI.Events.ViewActivatedEventArgs());
        }
    }

    public partial class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public System.Collections.Generic.List<Document> Documents { get; } = new System.Collections.Generic.List<Document>();

        public Document OpenDocumentFile(string fileName)
        {
            Document document = Document.Open(fileName);
            Documents.Add(document);
            return document;
        }
    }
}
