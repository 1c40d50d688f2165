/*
 * Sends a value serialized with Newtonsoft.Json as an application/json body; the generic subclass
 * only adds a typed view of the same Response.
 */
namespace QuareLia.Common.WebHosting.Mvc {
    using System.IO;
    using System.Net;
    using Newtonsoft.Json;

    public class JsonActionResult : EmptyActionResult, IActionResult<object> {
        public object Response { get; set; }

        public JsonActionResult() {
        }

        public JsonActionResult(object response) : this() {
            this.Response = response;
        }

        public JsonActionResult(HttpStatusCode code, object response) : this() {
            this.StatusCode = code;
            this.Response = response;
        }

        public override void WriteResponse(HttpListenerContext context) {
            base.WriteResponse(context);
            context.Response.ContentType = "application/json";
            // Disposing the writer also closes the output stream; a null Response writes the text
            // null.
            using (var sw = new StreamWriter(context.Response.OutputStream)) {
                sw.Write(JsonConvert.SerializeObject(this.Response));
            }
        }
    }

    public class JsonActionResult<T> : JsonActionResult, IActionResult<T> {
        /// <summary>
        /// The cast throws InvalidCastException if Response was reassigned to a value that is not a
        /// T.
        /// </summary>
        T IActionResult<T>.Response => (T)this.Response;

        public JsonActionResult() {
        }

        public JsonActionResult(T response) : base(response) {
        }

        public JsonActionResult(HttpStatusCode code, T response) : base(code, response) {
        }
    }
}
