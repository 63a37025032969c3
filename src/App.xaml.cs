/*
 * Reads five positional command-line arguments into the static properties of UpdateClass, which
 * the main window later reads. If the process is started with no arguments or with any count other
 * than five, it ends itself before base startup runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;

namespace Updater
{
    public static class UpdateClass
    {
        public static string Rar { get; set; }
        public static string Path { get; set; }
        public static string Language { get; set; }
        public static bool Error { get; set; }
        public static string ExePath { get; set; }
        public static string LogFilePath { get; set; }
    }

    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Count() > 0 == true)
            {
                // Argument order is fixed: install folder, archive file, UI language, program to
                // relaunch, then log file.
                if (e.Args.Count() == 5)
                {
                    UpdateClass.Path = e.Args[0];
                    UpdateClass.Rar = e.Args[1];
                    UpdateClass.Language = e.Args[2];
                    UpdateClass.ExePath = e.Args[3];
                    UpdateClass.LogFilePath = e.Args[4];
                }
                else
                {
                    Process.GetCurrentProcess().Kill();
                }
            }
            else
            {
                Process.GetCurrentProcess().Kill();
            }
            base.OnStartup(e);
        }
    }
}
