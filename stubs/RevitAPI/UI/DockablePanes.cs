// Plain stand-in for the Revit API (the host program), not Revit: dockable panes, each shown or hidden in the
// host's frame with the content its provider gave.
using System;

namespace Autodesk.Revit.UI
{
    public enum DockPosition { Floating = 0, Right = 2 }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Floating;
    }

    public class DockablePaneProviderData
    {
        // the host's WPF element; kept as set, the stand-in draws nothing
        public object FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; } = new DockablePaneState();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public class DockablePane
    {
        private readonly UIApplication m_Application;
        private bool m_Shown;

        internal DockablePane(UIApplication application) { m_Application = application; }

        public bool IsShown() => m_Shown;
        public void Show() => SetShown(true);
        public void Hide() => SetShown(false);

        private void SetShown(bool shown)
        {
            if (m_Shown == shown) return;
            m_Shown = shown;
            m_Application.OnDockableFrameVisibilityChanged();
        }
    }
}
