/*
 * Hosts the main window's code-behind, which keeps a maximized window inside the monitor's work
 * area, shows scan progress and results, and handles startup and the mouse back button. The
 * constructor stores the instance in a static field and registers a window-message hook once the
 * native handle exists. CalcFinish receives progress notifications and updates the status bar,
 * progress bar and chart. On Complete it also resets scan state and reports elapsed time from the
 * shared Stopwatch.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using DiskStat.Properties;
using static DiskStat.UserNotify;
using Math = System.Math;

namespace DiskStat
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Stopped in CalcFinish on Complete, and its elapsed time is shown as hh:mm:ss in the
        /// status text.
        /// </summary>
        public Stopwatch Stopwatch = new Stopwatch();
        
        /// <summary>
        /// Set in the constructor, so it holds the most recently constructed window.
        /// </summary>
        public static MainWindow ThisWindow;

        #region Window_Load

        /// <summary>
        /// Walks up the visual tree from MainGrid and returns the ancestor whose own parent is the
        /// MainWindow, cast to Grid (null if that ancestor is not a Grid).
        /// </summary>
        public Grid FindMainGrid()
        {
            DependencyObject element = VisualTreeHelper.GetParent(MainGrid);
            while (true)
            {
                var parentElement = VisualTreeHelper.GetParent(element);
                if (parentElement is MainWindow)
                {
                    return element as Grid;
                }
                element = parentElement;
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            ThisWindow = this;
            // The hook can only be added after the native window handle exists, which is why it
            // waits for SourceInitialized.
            SourceInitialized += win_SourceInitialized;
        }

        private void win_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource srcHwnd = HwndSource.FromHwnd(handle);
            srcHwnd?.AddHook(WindowProc);
        }
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // This message is routed to WmGetMinMaxInfo, and handled is set so the rest of the
                // window procedure does not process it again.
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }

            return IntPtr.Zero;
        }
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // Reads the structure the system passed by pointer, edits it, and writes it back at
            // the end so the system uses the changed values.
            var mmi = (Native.Minmaxinfo)Marshal.PtrToStructure(lParam, typeof(Native.Minmaxinfo));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            IntPtr monitor = Native.MonitorFromWindow(hwnd, /*MONITOR_DEFAULTTONEAREST*/ 0x00000002);

            if (monitor != IntPtr.Zero)
            {
                Native.Monitorinfo monitorInfo = new Native.Monitorinfo();
                Native.GetMonitorInfo(monitor, monitorInfo);
                Native.Rect rcWorkArea = monitorInfo.rcWork;
                Native.Rect rcMonitorArea = monitorInfo.rcMonitor;
                // The maximized position is relative to the monitor's origin. For example, if the
                // work area and the monitor both start at left 1920 and top 0, the position is
                // (0,0); a 1920x1080 monitor with a 40-pixel bottom taskbar gives a maximum size
                // of 1920x1040.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        #endregion

        #region Calc_Finish

        /// <summary>
        /// The meaning of p1, p2 and p3 depends on notify: CurrentSize uses p1 as the maximum and
        /// p2 as the value, SetFiles and SetFolders show p1, and SortProgressText shows p3.
        /// Exception is ignored, and any other value throws.
        /// </summary>
        public void CalcFinish(Notify notify, long p1, long p2, string p3, object param)
        {
            switch (notify)
            {
                case Notify.CurrentSize:
                    CompleteProgress.Maximum = p1;
                    CompleteProgress.Value = p2;
                    break;
                case Notify.SetFiles:
                    FilesText.Text = p1.ToString();
                    break;
                case Notify.SetFolders:
                    FoldersText.Text = p1.ToString();
                    break;
                case Notify.Sorting:
                    CompleteProgress.IsIndeterminate = true;
                    Ready.Text = Properties.Resources.SortText;
                    break;
                case Notify.SortProgressText:
                    Ready.Text = p3;
                    break;
                case Notify.Complete:
                {
                    CompleteProgress.IsIndeterminate = false;
                    Folder.Stop = false;
                    CompleteProgress.Maximum = 100;
                    CompleteProgress.Value = 0;
                    CompleteProgress.Visibility = Visibility.Hidden;
                    NavigationControl.ThisControl.AnalyzeButtonImage.Source = IconHelper.ToImageSource(Properties.Resources.mirozo_play_32);
                    var f = DiskStat.Content.ThisContent.DiskStatTree.SelectedItem as Folder;
                    // The drive root is the first three characters of the selected folder's path,
                    // so "C:\Windows" gives "C:\". With no selection it falls back to
                    // Statistics.CurrentDrive, and that key must exist in DriveStatistics.
                    string drive = f != null ? f.FullPath.Substring(0, 3) : Statistics.CurrentDrive;
                    DiskStatContent.ChartControl.RefreshChart(Folder.FirstFolder != null ? Folder.FirstFolder.FullPath : "", null, drive);
                    FilesText.Text = Folder.DriveStatistics[drive].Files.ToString();
                    FoldersText.Text = Folder.DriveStatistics[drive].Folders.ToString();
                    Stopwatch.Stop();
                    Ready.Text = Properties.Resources.UsedTime + " " + Stopwatch.Elapsed.ToString("hh\\:mm\\:ss");
                    App.SaveLog();
                    DiskStatContent.DiskStatList.Items.Refresh();
                    // The second collect and wait also frees objects that were only kept alive
                    // until their finalizers ran in the first pass.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    NavigationControl.ThisControl.AnalyzeButton.ToolTip = Properties.Resources.StartAnalysis;
                    break;
                }
                case Notify.Exception:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(notify.ToString(), notify, null);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var rd = new Native.Registrationdata {bNoShowRegWizard = false};
            Native.CheckRegistration(ref rd);
            if (!rd.pbCanContinue)
            {
                Application.Current.Shutdown();
            }
            // Sorts the list by the name column once at load.
            DiskStatContent.listViewHeader_Click(DiskStatContent.NameHeader, null);

            if (Settings.Default.BarChartSelected)
            {
                DiskStatNavigation.bar_Click(null, null);
            }
        }

        #endregion


        #region Back/Forward mouse buttons

        /// <summary>
        /// On the back mouse button, takes the last history entry as the current folder. The entry
        /// just before the first entry with that path becomes the target; for history A, B, C the
        /// target is B, and with one entry it is that entry.
        /// </summary>
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.XButton1)
            {
                Folder forward = Folder.FolderHistory.Last();
                Folder backward = Folder.FolderHistory.First();
                foreach (Folder folder in Folder.FolderHistory)
                {
                    if (folder.FullPath != forward.FullPath)
                        backward = folder;
                    else
                        break;
                }

                // Selects the first matching folder whose tree container is realized; if none is
                // realized, nothing changes.
                foreach (Folder folder in Folder.FolderHistory)
                {
                    if (folder.FullPath == backward.FullPath)
                    {
                        TreeViewItem tvi = TreeViewHelper.ContainerFromItem(DiskStat.Content.ThisContent.DiskStatTree, folder);
                        if (tvi != null)
                        {
                            tvi.IsSelected = true;
                            tvi.Focus();
                            break;
                        }                        
                    }
                }
            }
        }

        #endregion
    }
}
