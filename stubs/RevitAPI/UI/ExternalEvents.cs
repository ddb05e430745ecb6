// Plain stand-in for the Revit API (the host program), not Revit: an external event, by which a modeless window asks
// the host to run its handler in an API context. The stand-in has no idle loop: Raise runs the handler at once, with
// the session's application.
namespace Autodesk.Revit.UI
{
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted }

    public class ExternalEvent
    {
        private readonly IExternalEventHandler m_Handler;

        private ExternalEvent(IExternalEventHandler handler) { m_Handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            // Runs at once here; Revit queues it until idle.
            m_Handler.Execute(UIApplication.s_Session);
            return ExternalEventRequest.Accepted;
        }
    }

    public partial class UIApplication
    {
        internal static UIApplication s_Session;
    }
}
