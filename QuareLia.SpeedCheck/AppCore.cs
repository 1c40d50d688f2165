/*
 * Holds the app's settings and web server as shared static state. Startup loads settings, builds
 * the server over the program's UIF folder, sends its log events to trace output and starts it.
 * Shutdown expects Startup to have run, since it saves the settings and disposes the server.
 */
namespace QuareLia.SpeedCheck
{
    using QuareLia.Common;
    using QuareLia.SpeedCheck.Models;

    public static class AppCore
    {
        public static SpeedCheckServer Server { get; private set; }

        public static SpeedCheckAppSettings AppSettings { get; private set; }

        public static void Startup()
        {
            AppSettings = SpeedCheckAppSettings.Load();
            Server = new SpeedCheckServer(CommonUtils.CombineProgramFolder("UIF"));
            Server.Log += (sender, e) => System.Diagnostics.Trace.WriteLine(e.Message);
            Server.Start();
        }

        public static void Shutdown()
        {
            AppSettings.Save();
            Server.Dispose();
        }
    }
}
