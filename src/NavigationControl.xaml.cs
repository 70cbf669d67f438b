using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DiskStat.Properties;

namespace DiskStat
{
   /// <summary>
   /// Interaction logic for NavigationControl.xaml
   /// </summary>
   public partial class NavigationControl : UserControl
   {
      public static NavigationControl ThisControl;

      /// <summary>
      /// Read by the charts to pick their series. Pie is the choice while the setting is false;
      /// MainWindow calls bar_Click on load otherwise.
      /// </summary>
      public static bool BarChartChecked = false;
      public static bool PieChartChecked = true;

      /// <summary>
      /// The drive whose analysis runs, so that Stop reaches its statistics.
      /// </summary>
      string _analyzedDrive;

      public NavigationControl()
      {
         ThisControl = this;

         InitializeComponent();
         AnalyzeButtonImage.Source = IconHelper.ToImageSource(Properties.Resources.mirozo_play_32);
      }

      #region Analyze

      private void AnalyzeButton_Click(object sender, RoutedEventArgs e)
      {
         MainWindow window = MainWindow.ThisWindow;
         // The stopwatch runs from the start of an analysis until CalcFinish gets Complete.
         if (window.Stopwatch.IsRunning)
         {
            StopAnalysis(window);
            return;
         }

         // The Computer root, Top10 and the statistic nodes have no directory.
         var folder = DiskStat.Content.ThisContent.DiskStatTree.SelectedItem as Folder;
         if (folder == null || folder.DirectoryInfo == null)
         {
            MessageBox.Show(Properties.Resources.SelectDriveText);
            return;
         }

         Folder.Stop = false;
         Folder.FirstFolder = null;
         _analyzedDrive = folder.FullPath.Substring(0, 3);
         Statistics.CurrentDrive = _analyzedDrive;
         Folder.DriveStatistics[_analyzedDrive] = new Statistics();

         window.Stopwatch.Reset();
         window.Stopwatch.Start();
         window.CompleteProgress.Visibility = Visibility.Visible;
         window.Ready.Text = Properties.Resources.AnalyzeFilesystemStatus;
         AnalyzeButtonImage.Source = IconHelper.ToImageSource(Properties.Resources.mirozo_stop_32);
         AnalyzeButton.ToolTip = Properties.Resources.StopAnalysis;

         folder.CalculateFolderSize(window, window.CalcFinish, null);
      }

      /// <summary>
      /// A stopped analysis never sends Complete, so the button, stopwatch, progress bar and
      /// status text are put back here.
      /// </summary>
      private void StopAnalysis(MainWindow window)
      {
         Folder.Stop = true;
         Folder.DriveStatistics[_analyzedDrive].Stop = true;

         window.Stopwatch.Stop();
         window.CompleteProgress.IsIndeterminate = false;
         window.CompleteProgress.Visibility = Visibility.Hidden;
         window.Ready.Text = Properties.Resources.Ready;
         AnalyzeButtonImage.Source = IconHelper.ToImageSource(Properties.Resources.mirozo_play_32);
         AnalyzeButton.ToolTip = Properties.Resources.StartAnalysis;
      }

      #endregion

      #region Charts

      public void bar_Click(object sender, RoutedEventArgs e)
      {
         SelectChart(true);
      }

      public void pie_Click(object sender, RoutedEventArgs e)
      {
         SelectChart(false);
      }

      private void SelectChart(bool bar)
      {
         BarChartChecked = bar;
         PieChartChecked = !bar;
         BarChartButton.IsChecked = bar;
         PieChartButton.IsChecked = !bar;
         Settings.Default.BarChartSelected = bar;
         Settings.Default.Save();
         RefreshCharts();
      }

      private void RefreshCharts()
      {
         // A null tag keeps the list the chart shows.
         ChartControl.ThisChart.RefreshChart("", null, Statistics.CurrentDrive);
         FolderChart.ThisChart.ChartForSelectedFolder();
      }

      #endregion

      #region Top lists

      public void FilesBySize_OnClick(object sender, RoutedEventArgs e)
      {
         ShowTopList(FilesBySizeButton, Statistics.TopFilesBySize, sender);
      }

      public void FoldersBySize_OnClick(object sender, RoutedEventArgs e)
      {
         ShowTopList(FoldersBySizeButton, Statistics.TopFoldersBySize, sender);
      }

      public void FileTypesBySize_OnClick(object sender, RoutedEventArgs e)
      {
         ShowTopList(FileTypesBySizeButton, "FileExtensionSize", sender);
      }

      public void FileTypesByCount_OnClick(object sender, RoutedEventArgs e)
      {
         ShowTopList(FileTypesByCountButton, "FileExtensionCount", sender);
      }

      /// <summary>
      /// Marks the button as the current one. Clicked, it also selects the node under Top10, and
      /// the tree's selection handler then fills the list and the chart; the tree itself calls
      /// with a string sender.
      /// </summary>
      private void ShowTopList(RadioButton button, string tag, object sender)
      {
         button.IsChecked = true;
         // Top10 lists the statistics of the current drive, which exist only once it is analysed.
         if (sender is string || !Folder.DriveStatistics.ContainsKey(Statistics.CurrentDrive))
            return;

         TreeView tree = DiskStat.Content.ThisContent.DiskStatTree;
         Folder root = (Folder) tree.Items[0];
         Folder top10 = root.SubFolders.First(f => f.FullPath == "Top10");
         Folder node = top10.SubFolders.First(f => f.FullPath == tag);
         TreeViewItem item = null;
         foreach (Folder folder in new[] { root, top10, node })
         {
            item = TreeViewHelper.ContainerFromItem(tree, folder);
            if (item == null)
               return;
            item.IsExpanded = true;
            tree.UpdateLayout();
         }
         item.IsSelected = true;
      }

      #endregion

      #region Filter and order

      private void Filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // The items follow the order of FileAndFolderInfo.DateType: All, last day, week, month, year.
         Statistics.SortingDateType = (FileAndFolderInfo.DateType) FilterBox.SelectedIndex;
         SortAgain();
      }

      private void Order_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         Statistics.SortAscending = OrderBox.SelectedIndex == 0;
         SortAgain();
      }

      /// <summary>
      /// Both settings take effect on the next Sort, so the current drive's statistics are sorted
      /// again where it has some.
      /// </summary>
      private void SortAgain()
      {
         Statistics statistics;
         if (!Folder.DriveStatistics.TryGetValue(Statistics.CurrentDrive, out statistics))
            return;
         statistics.Sort();
         var folder = DiskStat.Content.ThisContent.DiskStatTree.SelectedItem as Folder;
         if (folder != null)
            folder.Refresh();
         RefreshCharts();
      }

      #endregion

      private void Bar_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
      {
         SystemMenuManager.ShowMenu(Window.GetWindow(this), PointToScreen(e.GetPosition(this)));
      }
   }
}
