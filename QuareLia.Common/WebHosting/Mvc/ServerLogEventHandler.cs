/*
 * Delegate signature for handlers receiving ServerLogEventArgs messages.
 */
namespace QuareLia.Common.WebHosting.Mvc {
    public delegate void ServerLogEventHandler(object sender, ServerLogEventArgs e);
}
