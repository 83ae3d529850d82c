/*
 * Empty hub message; DiagnosticsController opens the window when it arrives.
 */
namespace MiraNeoDiagnostics
{
    public class EventShowDiagnosticsWindow
    {
        public EventShowDiagnosticsWindow()
        {
        }
    }
}
