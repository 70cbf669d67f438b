using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

namespace DiskStat
{
    /// <summary>
    /// The program's start and its static helpers. A plain static class, so that the engine stays
    /// loadable where no WPF runs.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// Set as each worker thread's CurrentUICulture, so it is never null.
        /// </summary>
        public static CultureInfo CurrentCultureInfo = GetInstalledCulture();

        /// <summary>
        /// The file extensions registered with Windows, such as ".txt".
        /// </summary>
        public static HashSet<string> RegisteredFileTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        static ConcurrentQueue<string> _log = new ConcurrentQueue<string>();

        [STAThread]
        public static void Main()
        {
            Thread.CurrentThread.CurrentUICulture = CurrentCultureInfo;
            foreach (string name in Registry.ClassesRoot.GetSubKeyNames())
            {
                if (name.StartsWith("."))
                    RegisteredFileTypes.Add(name);
            }
            SplashForm.ShowSplash(true);
            new Application().Run(new MainWindow());
        }

        public static CultureInfo GetInstalledCulture()
        {
            return CultureInfo.InstalledUICulture;
        }

        /// <summary>
        /// Collects a time-stamped line; safe from any thread.
        /// </summary>
        public static void AddToLog(string text)
        {
            _log.Enqueue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text);
        }

        /// <summary>
        /// Appends the collected lines to DiskStat.log in the user's local application data folder.
        /// </summary>
        public static void SaveLog()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DiskStat");
            Directory.CreateDirectory(folder);
            using (StreamWriter writer = File.AppendText(Path.Combine(folder, "DiskStat.log")))
            {
                string line;
                while (_log.TryDequeue(out line))
                    writer.WriteLine(line);
            }
        }
    }
}
