namespace QuareLia.Common.WebHosting {
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using System.Web;

    /// <summary>
    /// Serves the files of one folder over HTTP on localhost, at a port that is free when it
    /// starts.
    /// </summary>
    public class FileServer : IDisposable {
        private readonly HttpListener listener = new HttpListener();
        private readonly string fileFolder;

        public Uri RootUri { get; private set; }

        public FileServer(string fileFolder) {
            this.fileFolder = Path.GetFullPath(fileFolder);
        }

        public void Start() {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            this.RootUri = new Uri($"http://localhost:{port}/");
            this.listener.Prefixes.Add(this.RootUri.AbsoluteUri);
            this.listener.Start();
            Task.Run(this.Listen);
        }

        /// <summary>
        /// Each request is answered on its own task; the loop ends when the listener is closed.
        /// </summary>
        private async Task Listen() {
            while (this.listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = await this.listener.GetContextAsync();
                } catch (Exception) {
                    return;
                }
                var _ = Task.Run(() => this.ProcessRequest(context));
            }
        }

        /// <summary>
        /// Answers with the file of the request path under the folder, "/" giving index.html, and
        /// 404 where there is none.
        /// </summary>
        protected virtual async Task ProcessRequest(HttpListenerContext context) {
            var relativePath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            var filePath = Path.GetFullPath(Path.Combine(this.fileFolder, relativePath.Length == 0 ? "index.html" : relativePath));
            if (!filePath.StartsWith(this.fileFolder + Path.DirectorySeparatorChar) || !File.Exists(filePath)) {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
            } else {
                context.Response.ContentType = MimeMapping.GetMimeMapping(filePath);
                using (var stream = File.OpenRead(filePath)) {
                    context.Response.ContentLength64 = stream.Length;
                    await stream.CopyToAsync(context.Response.OutputStream);
                }
            }
            context.Response.Close();
        }

        public void Dispose() {
            this.listener.Close();
        }
    }
}
