using System.IO;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;

namespace DiskStat
{
   /// <summary>
   /// Interaction logic for FolderChart.xaml: the share of each subfolder of the folder selected in
   /// the tree.
   /// </summary>
   public partial class FolderChart : UserControl
   {
      public static FolderChart ThisChart;

      public FolderChart()
      {
         ThisChart = this;

         InitializeComponent();
      }

      public void ChartForSelectedFolder()
      {
         StatisticCollection.ClearFolderStatisticData();

         // A subfolder's size is its analysed size as the list shows it, -1 where it has none.
         // Only a drive or folder has subfolders.
         var folder = DiskStat.Content.ThisContent.DiskStatTree.SelectedItem as Folder;
         if (folder != null && folder.DirectoryInfo != null)
         {
            foreach (FileAndFolderInfo item in folder.FilesAndFolders)
            {
               if (item.FsInfo.Attributes.HasFlag(FileAttributes.Directory) && item.Length != -1)
                  StatisticCollection.AddFolderStatisticData(item.Name, item.Length, item.FullName, item);
            }
         }

         DataPointSeries series = NavigationControl.BarChartChecked
                                     ? (DataPointSeries) new ColumnSeries { Title = Properties.Resources.SizeInBytes }
                                     : new PieSeries();
         series.DescriptionValuePath = "Description";
         series.IndependentValuePath = "Key";
         series.DependentValuePath = "Value";
         series.ItemsSource = StatisticCollection.FolderStatisticData;
         series.IsSelectionEnabled = true;
         series.AnimationSequence = AnimationSequence.Simultaneous;

         Chart chart = new Chart();
         chart.Series.Add(series);
         FolderChartGrid.Children.Clear();
         FolderChartGrid.Children.Add(chart);
      }
   }
}
