/*
 * Event payload holding one server log message.
 */
namespace QuareLia.Common.WebHosting.Mvc {
    public class ServerLogEventArgs {
        public string Message { get; set; }
    }
}
