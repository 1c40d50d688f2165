/*
 * Checks online for a newer release when the window loads, shows the current and newest versions
 * with the change log, and on request downloads the release zip into the program folder, unpacks
 * it over the existing files, saves the new version info and deletes the zip. OnUpdateButtonClick
 * relies on the programPath and versionInfo fields that Window_Loaded fills. Network and disk work
 * runs in started Tasks, so any exception reaches the await and is shown in a message box.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Newtonsoft.Json;
using QuareLia.Common.AppVersion;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace QuareLia.Updater
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private string programPath;
		private VersionInfo versionInfo;

		public MainWindow()
		{
			InitializeComponent();
		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Goes two levels up from the updater assembly, e.g.
			// C:\App\Updater\QuareLia.Updater.dll gives C:\App.
			programPath = Path.GetDirectoryName(Path.GetDirectoryName(typeof(MainWindow).Assembly.Location));

			VersionInfo currentVersion = VersionUpdater.GetCurrentVersion(programPath);

			VersionInfo newestVersion = null;
			try
			{
				Task task = new Task(() => { newestVersion = VersionUpdater.CheckVersion(); });
				task.Start();
				await task;
			}
			catch (Exception)
			{
				// The window closes because there is no newest version to compare with or install.
				MessageBox.Show("Sorry there was a problem when checking version. Please try again later", Title, MessageBoxButton.OK, MessageBoxImage.Error);
				Close();
				return;
			}

			// The "1.0.0" fallback only affects the displayed text, not the comparison below.
			string versionInfoStr = $"Current Version: {currentVersion.VersionText ?? "1.0.0"}{Environment.NewLine}";
			versionInfoStr += $"Newest Version: {newestVersion.VersionText}";

			lblVersion.Content = versionInfoStr;
			txtChangeLog.Text = newestVersion.ChangeLog;

			// Only a strictly greater number enables the update; equal or older numbers show the
			// up-to-date text.
			if (newestVersion.VersionNumber > currentVersion.VersionNumber)
			{
				btnUpdate.IsEnabled = true;
			}
			else
			{
				btnUpdate.IsEnabled = false;
				btnUpdate.Content = "Your App is already up to date!";
			}

			lblChecking.Visibility = Visibility.Hidden;
			pnlUpdateInfo.Visibility = Visibility.Visible;

			versionInfo = newestVersion;
		}

		private async void OnUpdateButtonClick(object sender, RoutedEventArgs e)
		{
			btnUpdate.IsEnabled = false;
			try
			{
				// The version file is written only after every entry has extracted, so a failed
				// extraction keeps the old version recorded.
				Task task = new Task(() =>
				{
					// Download the update zip
					Uri fullDownloadLink = VersionUpdater.GetFullDownloadLink(versionInfo);
					string downloadFile = Path.GetFileName(versionInfo.DownloadLink);
					string downloadTargetPath = Path.Combine(programPath, downloadFile);
					using (WebClient wc = new WebClient())
					{
						wc.DownloadFile(fullDownloadLink, downloadTargetPath);
					}

					// Extract the update zip
					byte[] buffer = new byte[4096];
					string programFullPath = Path.GetFullPath(programPath);
					// The trailing separator stops the prefix check from accepting a sibling
					// folder, e.g. C:\AppOld\x against C:\App.
					if (!programFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
					{
						programFullPath += Path.DirectorySeparatorChar;
					}
					using (FileStream fileStream = File.OpenRead(downloadTargetPath))
					using (ZipFile zipFile = new ZipFile(fileStream))
						foreach (ZipEntry zipEntry in zipFile)
							if (zipEntry.IsFile)
							{
								string entryFileName = zipEntry.Name;
								using (Stream zipStream = zipFile.GetInputStream(zipEntry))
								{
									string fullZipToPath = Path.GetFullPath(Path.Combine(programPath, entryFileName));
									// Any entry whose resolved path leaves the program folder
									// aborts the whole update, and entries already written stay in
									// place.
									if (!fullZipToPath.StartsWith(programFullPath, StringComparison.OrdinalIgnoreCase))
									{
										throw new InvalidDataException($"Archive entry '{entryFileName}' lies outside the program folder.");
									}
									string directoryName = Path.GetDirectoryName(fullZipToPath);
									if (directoryName.Length > 0)
									{
										Directory.CreateDirectory(directoryName);
									}

									// File.Create overwrites existing files, which is how old
									// program files get replaced.
									using (FileStream streamWriter = File.Create(fullZipToPath))
									{
										StreamUtils.Copy(zipStream, streamWriter, buffer);
									}
								}
							}

					// Write version info
					File.WriteAllText(VersionUpdater.GetCurrentVersionPath(programPath), JsonConvert.SerializeObject(versionInfo));

					// Delete the update zip
					File.Delete(downloadTargetPath);
				});
				task.Start();
				await task;

				MessageBox.Show("The program is updated!", Title, MessageBoxButton.OK, MessageBoxImage.Information);

				Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show($"Error while updating the program. Please try again later.{Environment.NewLine}{ex.Message}", Title, MessageBoxButton.OK, MessageBoxImage.Error);
				// Re-enabled so the user can retry after the error.
				btnUpdate.IsEnabled = true;
			}
		}
	}
}
