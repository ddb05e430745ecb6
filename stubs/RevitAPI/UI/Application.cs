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

        public UIControlledApplication(UIApplication application) { m_Application = application; }

        // the stand-in has no ribbon: tabs and panels are not kept
        public void CreateRibbonTab(string tabName) { }
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => new RibbonPanel();

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            m_Application.RegisterDockablePane(id, provider);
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

        // the provider gives the pane's content; the stand-in draws nothing, so only the pane's state is kept
        internal void RegisterDockablePane(DockablePaneId id, IDockablePaneProvider provider)
        {
            provider.SetupDockablePane(new DockablePaneProviderData());
            m_DockablePanes[id.Guid] = new DockablePane(this);
        }

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            DockablePane pane;
            m_DockablePanes.TryGetValue(id.Guid, out pane);
            return pane;
        }

        internal void OnDockableFrameVisibilityChanged()
        {
            DockableFrameVisibilityChanged?.Invoke(this, new DockableFrameVisibilityChangedEventArgs());
        }
    }
}
