// Plain stand-in for the Revit API (the host program), not Revit: ribbon panels and the push buttons that start
// an add-in's commands. The stand-in has no ribbon to show, so it keeps none of them.
namespace Autodesk.Revit.UI
{
    public abstract class RibbonItemData
    {
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) { }

        /// <summary>
        /// Ignored here; Revit uses it for availability.
        /// </summary>
        public string AvailabilityClassName { set { } }
    }

    public class RibbonItem
    {
        internal RibbonItem() { }
    }

    public class RibbonPanel
    {
        internal RibbonPanel() { }

        public RibbonItem AddItem(RibbonItemData itemData) => new RibbonItem();
    }
}
