namespace QuareLia.Tests
{
    using System.Diagnostics;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using QuareLia.Common;

    /// <summary>
    /// Starts the stand-ins of the repository's folder stubs/, found upward from the program folder.
    /// </summary>
    static class Stubs
    {
        static readonly string Folder = FindFolder();

        static string FindFolder()
        {
            var folder = CommonUtils.CombineProgramFolder("");
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(folder, "stubs");
        }

        /// <summary>
        /// Runs python3 stubs/script with its arguments and waits until it listens on port.
        /// </summary>
        public static Process Start(int port, string script, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Folder, script)}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            for (var i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(100);
            return process;
        }

        public static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("localhost", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
