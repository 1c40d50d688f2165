/*
 * Base for request handlers: MvcServer creates one per request, sets Context and Server, then
 * calls a routed method that builds its reply with the result helpers here.
 */
namespace QuareLia.Common.WebHosting.Mvc {
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using System.Web;

    public class ApiController {
        private NameValueCollection parameters;

        public HttpListenerContext Context { get; internal set; }
        public MvcServer Server { get; internal set; }

        /// <summary>
        /// The query string is parsed on first access and cached for the controller's lifetime.
        /// </summary>
        public NameValueCollection Parameters => this.parameters ?? (this.parameters = this.ParseQueryString());

        protected async Task<string> GetBodyString() {
            // Disposing the reader closes the request stream, so the body can be read only once.
            using (var streamReader = new StreamReader(this.Context.Request.InputStream)) {
                return await streamReader.ReadToEndAsync();
            }
        }

        protected NameValueCollection ParseQueryString() {
            return HttpUtility.ParseQueryString(this.Context.Request.Url.Query);
        }

        public IActionResult Ok() {
            return this.StatusCode(HttpStatusCode.OK);
        }

        public IActionResult StatusCode(HttpStatusCode statusCode) {
            return new EmptyActionResult(statusCode);
        }

        /// <summary>
        /// Both JSON helpers keep the default status 200.
        /// </summary>
        public JsonActionResult Json(object obj) {
            return new JsonActionResult(obj);
        }

        public JsonActionResult<T> Json<T>(T obj) {
            return new JsonActionResult<T>(obj);
        }

        public StringActionResult String(string response) {
            return new StringActionResult(response);
        }
    }
}
