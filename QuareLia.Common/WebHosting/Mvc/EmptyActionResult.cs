/*
 * Action result that sends only a status code, 200 unless another is given, and no body.
 */
namespace QuareLia.Common.WebHosting.Mvc {
    using System.Net;

    public class EmptyActionResult : IActionResult {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;

        public EmptyActionResult() {
        }

        public EmptyActionResult(HttpStatusCode statusCode) : this() {
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// Subclasses call this first so the status is set before any body is written.
        /// </summary>
        public virtual void WriteResponse(HttpListenerContext context) {
            context.Response.StatusCode = (int)this.StatusCode;
        }
    }
}
