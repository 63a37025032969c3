/*
 * Applies an update archive to an install folder and shows whether it worked. On load, the window
 * ends two processes found by fixed names and waits, then extracts the archive on a worker thread.
 * The result is set in a shared flag, and afterwards the UI shows either the success panel or the
 * failure panel. The archive, target folder, language, relaunch path and log path all come from
 * UpdateClass, so App.OnStartup must fill it before this window is built.
 */
using SharpCompress.Archives;
using SharpCompress.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Updater
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // Any language value other than "ru-RU", including null, gives the English texts.
            if (UpdateClass.Language == "ru-RU")
            {
                this.InstallLabel.Content = "Установка обновлений. Пожалуйста, подождите...";
                this.SuccessInstalLabel.Content = "Обновление успешно установлено.";
                this.StartProgram.Content = "Запустить программу";
                this.FailedInstalLabel.Content = "Ошибка при установке обновления. Подробности смотрите в логе.";
            }
            else
            {
                this.InstallLabel.Content = "Install updates. Please wait...";
                this.SuccessInstalLabel.Content = "Update successfully installed.";
                this.StartProgram.Content = "Run the program";
                this.FailedInstalLabel.Content = "Error installing update. See the log for details.";
            }
        }

        private void CloseWindow_Click(object sender, RoutedEventArgs e)
        {
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Runs once the window is shown, so the "please wait" panel is visible while the
        /// extraction runs on a worker thread.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool hasError = false;
            Process[] processes = Process.GetProcessesByName("SketchSelfie");
            foreach (Process process in processes)
            {
                process.Kill();
            }
            processes = Process.GetProcessesByName("SketchSelfieService");
            foreach (Process process in processes)
            {
                process.Kill();
            }
            // The ten-second pause gives the ended processes time to exit before their files are
            // overwritten.
            await Task.Delay(10000);
            await Task.Run(() =>
            {
                try
                {
                    using var archive = ArchiveFactory.Open(UpdateClass.Rar);
                    string baseFolder = System.IO.Path.GetFullPath(string.IsNullOrEmpty(UpdateClass.Path) ? Directory.GetCurrentDirectory() : UpdateClass.Path);
                    // The trailing separator makes the prefix test below match whole folders only,
                    // so "C:\App" does not accept "C:\AppData\x".
                    if (!baseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        baseFolder += System.IO.Path.DirectorySeparatorChar;
                    }
                    foreach (var entry in archive.Entries)
                    {
                        if (!entry.IsDirectory)
                        {
                            // Any entry whose key contains one of these names is skipped, wherever
                            // it sits in the archive.
                            if (!entry.Key.Contains("Updater.exe") && !entry.Key.Contains("Updater.pdb") && !entry.Key.Contains("SharpCompress.dll"))
                            {
                                // Each "Debug\" segment in the key is removed. For example,
                                // "Debug\bin\a.dll" becomes "bin\a.dll" under the install folder.
                                string relativePath = entry.Key.Replace("Debug\\", "");
                                string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(UpdateClass.Path, relativePath));
                                // An entry that resolves outside the install folder is skipped.
                                // For example, a key like "..\x.dll" resolves to a path that no
                                // longer starts with baseFolder.
                                if (!path.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                                if (Directory.Exists(System.IO.Path.GetDirectoryName(path)) == false)
                                {
                                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                                }

                                // Existing files are replaced. The folder was created just above,
                                // so the write has somewhere to go.
                                entry.WriteToFile(path, new ExtractionOptions() { ExtractFullPath = true, Overwrite = true });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The first exception stops all later entries, so files extracted before it
                    // stay in place. The message and stack trace are appended to the log file.
                    File.AppendAllText(UpdateClass.LogFilePath, ex.Message + ex.StackTrace + Environment.NewLine);
                    hasError = true;
                }
            });
            // hasError is set inside the worker lambda and read only after the await, once that
            // work has finished.
            if (hasError == false)
            {
                Header.Background = Brushes.LimeGreen;
                InstallUpdateGrid.Visibility = Visibility.Hidden;
                FailedInstallUpdateGrid.Visibility = Visibility.Hidden;
                SuccessInstallUpdateGrid.Visibility = Visibility.Visible;
            }
            else
            {
                Header.Background = new SolidColorBrush(Color.FromArgb(255, 233, 84, 80));
                InstallUpdateGrid.Visibility = Visibility.Hidden;
                SuccessInstallUpdateGrid.Visibility = Visibility.Hidden;
                FailedInstallUpdateGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Starts the given program and then ends this process at once.
        /// </summary>
        private void StartProgram_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(UpdateClass.ExePath);
            Process.GetCurrentProcess().Kill();
        }
    }
}
