/*
 * Contract for reply objects that set status and write a body; the generic form also exposes the
 * typed payload.
 */
namespace QuareLia.Common.WebHosting.Mvc {
    using System.Net;

    public interface IActionResult {
        HttpStatusCode StatusCode { get; }

        void WriteResponse(HttpListenerContext context);
    }

    public interface IActionResult<T> : IActionResult {
        T Response { get; }
    }
}
