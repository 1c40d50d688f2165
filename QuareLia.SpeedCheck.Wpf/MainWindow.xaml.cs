/*
 * Shows the AppCore server's root page in a browser control and checks the version in the
 * background when the window loads. If a newer version exists, it offers to launch the updater and
 * close the window.
 */
namespace QuareLia.SpeedCheck.Wpf
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using QuareLia.Common.AppVersion;

    /// <summary>
    /// Main window for the SpeedCheck WPF app.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Navigation starts first, and CheckForUpdate returns to this handler at its first
            // await, so the version lookup does not hold up loading.
            webBrowser.Navigate(AppCore.Server.RootUri);
            this.CheckForUpdate();
        }

        public async void CheckForUpdate()
        {
            // Any exception from the lookup or the comparison is swallowed, so the window keeps
            // running and shows no update prompt.
            try
            {
                string programPath = null;
                VersionInfo currentVersion = null, newestVersion = null;
                // The task is created cold and started explicitly; the captured locals are filled
                // on a pool thread and read only after the await.
                Task setupVersion = new Task(() =>
                {
                    programPath = Path.GetDirectoryName(typeof(MainWindow).Assembly.Location);
                    currentVersion = VersionUpdater.GetCurrentVersion(programPath);
                    newestVersion = VersionUpdater.CheckVersion();
                });
                setupVersion.Start();
                await setupVersion;

                if (newestVersion.VersionNumber > currentVersion.VersionNumber)
                {
                    var result = MessageBox.Show("New update available. Do you want to update it?", this.Title,
                        MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                        try
                        {
                            Process.Start(Path.Combine(programPath, "Updater\\AppUpdater.exe"));
                            // The window closes only if Process.Start did not throw; otherwise the
                            // error is shown and the window stays open.
                            this.Close();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error launching the updater: " + ex.Message, this.Title,
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                }
            }
            catch (Exception) { }
        }
    }
}
