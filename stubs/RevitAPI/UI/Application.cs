// Plain stand-in for the Revit API (the host program), not Revit: an add-in application started by the host,
// the ribbon tabs and panels it makes, the dockable panes it registers and the events it subscribes to.
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIControlledApplication
    {
        private readonly UIApplication m_Application;
        private readonly Dictionary<string, List<RibbonPanel>> m_Tabs = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(UIApplication application) { m_Application = application; }

        public void CreateRibbonTab(string tabName)
        {
            if (!m_Tabs.ContainsKey(tabName)) m_Tabs.Add(tabName, new List<RibbonPanel>());
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            CreateRibbonTab(tabName);
            RibbonPanel panel = new RibbonPanel(panelName);
            m_Tabs[tabName].Add(panel);
            return panel;
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            m_Application.RegisterDockablePane(id, title, provider);
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add { m_Application.ViewActivated += value; }
            remove { m_Application.ViewActivated -= value; }
        }

        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged
        {
            add { m_Application.DockableFrameVisibilityChanged += value; }
            remove { m_Application.DockableFrameVisibilityChanged -= value; }
        }
    }

    public partial class UIApplication
    {
        private readonly Dictionary<Guid, DockablePane> m_DockablePanes = new Dictionary<Guid, DockablePane>();

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<DockableFrameVisibilityChangedEventArgs> DockableFrameVisibilityChanged;

        internal void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            DockablePaneProviderData data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            m_DockablePanes[id.Guid] = new DockablePane(this, title, data);
        }

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            DockablePane pane;
            m_DockablePanes.TryGetValue(id.Guid, out pane);
            return pane;
        }

        internal void OnDockableFrameVisibilityChanged(bool shown)
        {
            DockableFrameVisibilityChanged?.Invoke(this, new DockableFrameVisibilityChangedEventArgs(shown));
        }
    }
}
