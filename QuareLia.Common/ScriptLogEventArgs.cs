/*
 * Event payload carrying a single log message text.
 */
namespace QuareLia.Common {
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ScriptLogEventArgs {
        public string Message { get; set; }
    }
}
