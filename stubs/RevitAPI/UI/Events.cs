// Plain stand-in for the Revit API (the host program), not Revit: the arguments of the user interface's events,
// and the main window of the session (the stand-in has no window).
using System;

namespace Autodesk.Revit.UI.Events
{
    public partial class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs() { }
    }

    public partial class DockableFrameVisibilityChangedEventArgs : EventArgs
    {
        internal DockableFrameVisibilityChangedEventArgs() { }
    }
}

namespace Autodesk.Windows
{
    public static partial class ComponentManager
    {
        /// <summary>
        /// Zero here; Revit gives its main window handle.
        /// </summary>
        public static IntPtr ApplicationWindow { get; } = IntPtr.Zero;
    }
}
