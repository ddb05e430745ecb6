// Plain stand-in for the Revit API (the host program), not Revit: the sun and shadow settings of a view.
using System.Linq;

namespace Autodesk.Revit.DB
{
    // the site's place, in radians
    public partial class SunAndShadowSettings : Element
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public partial class View
    {
        // the document's one settings element, made on first use
        public SunAndShadowSettings SunAndShadowSettings =>
            Document.AllElements.OfType<SunAndShadowSettings>().FirstOrDefault() ?? Document.AddElement(new SunAndShadowSettings());
    }
}
