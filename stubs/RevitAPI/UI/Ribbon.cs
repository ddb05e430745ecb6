// Plain stand-in for the Revit API (the host program), not Revit: ribbon panels and the push buttons that start
// an add-in's commands.
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public abstract class RibbonItemData
    {
        internal readonly string Name, Text;

        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        internal abstract RibbonItem CreateItem();
    }

    public class PushButtonData : RibbonItemData
    {
        internal readonly string AssemblyName, ClassName;

        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AvailabilityClassName { get; set; }
        internal override RibbonItem CreateItem() => new PushButton(this);
    }

    public class RibbonItem
    {
        internal readonly RibbonItemData Data;

        internal RibbonItem(RibbonItemData data) { Data = data; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data) { }
    }

    public class RibbonPanel
    {
        internal readonly string Name;
        internal readonly List<RibbonItem> Items = new List<RibbonItem>();

        internal RibbonPanel(string name) { Name = name; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData.CreateItem();
            Items.Add(item);
            return item;
        }
    }
}
