/*
 * Sends a string as a text/plain body after the base status code.
 */
namespace QuareLia.Common.WebHosting.Mvc {
    using System.IO;
    using System.Net;

    public class StringActionResult : EmptyActionResult, IActionResult<string> {
        public string Response { get; set; }

        public StringActionResult() {
        }

        public StringActionResult(string response) : this() {
            this.Response = response;
        }

        public override void WriteResponse(HttpListenerContext context) {
            base.WriteResponse(context);
            context.Response.ContentType = "text/plain";
            // Disposing the writer closes the output stream; a null Response writes an empty body.
            using (var sw = new StreamWriter(context.Response.OutputStream)) {
                sw.Write(this.Response);
            }
        }
    }
}
