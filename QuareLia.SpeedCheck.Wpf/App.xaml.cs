/*
 * Wires the WPF application's startup and exit events to AppCore, so it starts when the app
 * launches and shuts down on exit.
 */
namespace QuareLia.SpeedCheck.Wpf
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppCore.Startup();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            AppCore.Shutdown();
        }
    }
}
