/*
 * Extends FileServer with routed API calls: at construction it maps Route URLs to parameterless
 * methods of ApiController subclasses, and each request is first matched against that table. A
 * match builds a fresh controller, runs the method, awaits it when it returns a Task, and writes
 * the resulting IActionResult. Unmatched paths, null results and 404 results fall through to base
 * file serving, and any exception becomes a 500 reply carrying the exception text.
 */
namespace QuareLia.Common.WebHosting {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Threading.Tasks;
    using Mvc;

    public class MvcServer : FileServer {
        public event ScriptLogEventHandler Log;

        private static readonly Type[] emptyTypeArray = { };
        private static readonly object[] emptyObjectArray = { };

        private Dictionary<string, MethodInfo> Routes { get; set; }

        public MvcServer(string fileFolder) : base(fileFolder) {
            this.LoadRoutes();
        }

        public void WriteLog(string message) {
            this.Log?.Invoke(this, new ScriptLogEventArgs {
                Message = message,
            });
        }

        private void LoadRoutes() {
            var asm = this.GetType().Assembly;
            // Keys ignore case, so api/Items and API/items are the same route.
            this.Routes = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

            var controllerType = typeof(ApiController);
            // Only direct subclasses of ApiController in the assembly of the runtime server type
            // are scanned.
            var controllerTypes = asm.DefinedTypes.Where(x => x.BaseType == controllerType);
            foreach (var type in controllerTypes) {
                foreach (var method in type.DeclaredMethods) {
                    if (!method.GetParameters().Any()) {
                        var route = method.GetCustomAttribute<RouteAttribute>();
                        if (route != null) {
                            // Add throws on a repeated URL, so duplicate routes fail construction.
                            this.Routes.Add(route.Url, method);
                        }
                    }
                }
            }
        }

        protected override async Task ProcessRequest(HttpListenerContext context) {
            try {
                // Drops the leading slash: /api/items becomes the key api/items.
                var path = context.Request.Url.AbsolutePath.Substring(1);
                this.WriteLog(path);
                if (this.Routes.TryGetValue(path, out var method)) {
                    // Needs a public parameterless constructor; without one GetConstructor returns
                    // null and the call throws, giving a 500.
                    var controller = method
                        .DeclaringType
                        .GetConstructor(emptyTypeArray)
                        .Invoke(emptyObjectArray) as ApiController;
                    controller.Context = context;
                    controller.Server = this;
                    var returnType = method.ReturnType;
                    IActionResult result = null;

                    if (returnType == typeof(Task)) {
                        // A plain Task has no value, so success replies 204 No Content.
                        await (method.Invoke(controller, emptyObjectArray) as Task);
                        result = new EmptyActionResult(HttpStatusCode.NoContent);
                    } else if (returnType.IsSubclassOfRawGeneric(typeof(Task<>))) {
                        var task = method.Invoke(controller, emptyObjectArray) as Task;
                        await task;
                        // Result is read through dynamic because the Task<T> type is only known at
                        // runtime; a value not convertible to IActionResult throws.
                        result = ((dynamic)task).Result;
                    } else if (returnType == null) {
                        result = new EmptyActionResult(HttpStatusCode.NoContent);
                    } else {
                        // A return value that is not an IActionResult becomes null and is served
                        // as a file instead.
                        result = method.Invoke(controller, emptyObjectArray) as IActionResult;

                        // Void methods still run above; their reply is 204.
                        if (returnType == typeof(void)) {
                            result = new EmptyActionResult(HttpStatusCode.NoContent);
                        }
                    }

                    if (result == null || result.StatusCode == HttpStatusCode.NotFound) {
                        await base.ProcessRequest(context);
                    } else {
                        result.WriteResponse(context);
                        context.Response.Close();
                    }
                } else {
                    await base.ProcessRequest(context);
                }
            } catch (Exception ex) {
                // Failures while writing the error reply, such as an already closed response, are
                // ignored.
                try {
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    using (var sw = new StreamWriter(context.Response.OutputStream)) {
                        sw.WriteLine(ex.ToString());
                    }
                    context.Response.Close();
                } catch (Exception) {
                }
            }
        }
    }
}
