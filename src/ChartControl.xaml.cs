/*
 * Charts the top entries of one statistic for one drive. RefreshChart falls back to the last tag
 * shown. ViewChart(tag, drive) then refills the shared StatisticCollection.TopStatisticData from
 * Folder.DriveStatistics. The parameterless ViewChart puts a new chart bound to that data into
 * ChartGrid, in place of the one it added before. NavigationControl's checkboxes choose which
 * series the chart gets.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using DiskStat.Properties;

namespace DiskStat
{
   /// <summary>
   /// Interaction logic for ChartControl.xaml
   /// </summary>
   public partial class ChartControl : UserControl
   {
      /// <summary>
      /// Tag used when RefreshChart receives null. It changes only once ViewChart has accepted both
      /// the tag and the drive.
      /// </summary>
      public static string CurrentTag = Statistics.TopFilesBySize;

      /// <summary>
      /// Index of this control's last chart in ChartGrid.Children, or -1 before the first chart.
      /// The removal assumes no other child has shifted that index since.
      /// </summary>
      int lastAddedChildren = -1;

      /// <summary>
      /// Holds the most recently constructed instance, set before InitializeComponent runs.
      /// </summary>
      public static ChartControl ThisChart;
      public ChartControl()
      {
         ThisChart = this;

         InitializeComponent();
      }

      public void RefreshChart(string folder, string tag, string drive)
      {
         if (tag == null)
            tag = CurrentTag;

         ViewChart(tag, drive);
      }

      private void ViewChart(string chartTag, string drive)
      {
         // Only tags in Statistics.StatisticsLocalization are charted, and only for drives that
         // already have statistics. A rejected call leaves the data and CurrentTag as they were.
         if (!Statistics.IsStatisticFolder(chartTag))
            return;

         if (!Folder.DriveStatistics.ContainsKey(drive))
            return;

         // The collection is emptied for this drive first, then refilled with at most ten entries
         // from whichever case matches.
         StatisticCollection.ClearTopStatisticData(drive);

         CurrentTag = chartTag;

         long processed = 0;
         long smallFilesSum = 0;
         long unusualFilesSum = 0;

         switch (chartTag)
         {
            // Statistics.Sort re-inserts these tables largest value first, so the first ten
            // entries enumerated are the top ten. The extension serves as both key and
            // description.
            case "FileExtensionSize":
               foreach (var file in Folder.DriveStatistics[drive].FileExtensionSize)
               {
                  if (processed == 10)
                     break;
                  StatisticCollection.AddTopStatisticData(drive, file.Key, file.Value, file.Key);
                  processed++;
               }
               break;
            case "FileExtensionCount":
               foreach (var file in Folder.DriveStatistics[drive].FileExtensionCount)
               {
                  if (processed == 10)
                     break;
                  StatisticCollection.AddTopStatisticData(drive, file.Key, file.Value, file.Key);
                  processed++;
               }
               break;
            default:
               // Other tags index the file or folder list in the order Sort left it. Each
               // description puts the directory on a second line under the name.
               KeyValuePair<List<FileAndFolderInfo>, System.Comparison<FileAndFolderInfo>> value = Folder.DriveStatistics[drive].Statistic[chartTag];
               foreach (var file in value.Key)
               {
                  if (processed == 10)
                     break;
                  StatisticCollection.AddTopStatisticData(drive, file.Name, file.Length, file.Name + "\n" + file.Directory);
                  processed++;
               }
               break;
         }
         if (smallFilesSum > 0)
            StatisticCollection.AddTopStatisticData(drive, Properties.Resources.SmallItemsDatapoint, smallFilesSum, Properties.Resources.SmallItemsDatapoint);
         if (unusualFilesSum > 0)
            StatisticCollection.AddTopStatisticData(drive, Properties.Resources.UnusualItemsDatapoint, unusualFilesSum, Properties.Resources.UnusualItemsDatapoint);

         ViewChart();
      }
      private void ViewChart()
      {
         Chart chart = new Chart();
         chart.SetValue(Grid.RowProperty, 1);
         chart.SetValue(Grid.ColumnProperty, 0);
         chart.SetValue(Grid.ColumnSpanProperty, 2);
         chart.HorizontalAlignment = HorizontalAlignment.Stretch;
         chart.VerticalAlignment = VerticalAlignment.Stretch;
         // The checkboxes are read independently, so the chart may hold a column series, a pie
         // series, both or neither, all bound to the same data.
         if (NavigationControl.BarChartChecked)
         {
            var series = new ColumnSeries {
               DescriptionValuePath = "Description",
               IndependentValuePath = "Key",
               DependentValuePath = "Value",
               // Setting the ItemsSource property to the above list
               ItemsSource = StatisticCollection.TopStatisticData,
               IsSelectionEnabled = true,
               AnimationSequence = System.Windows.Controls.DataVisualization.Charting.AnimationSequence.Simultaneous,
               Title = Properties.Resources.SizeInBytes,
            };
            chart.Series.Add(series);
         }
         if (NavigationControl.PieChartChecked)
         {
            var series = new PieSeries {
               DescriptionValuePath = "Description",
               IndependentValuePath = "Key",
               DependentValuePath = "Value",
               // Setting the ItemsSource property to the above list
               ItemsSource = StatisticCollection.TopStatisticData,
               IsSelectionEnabled = true,
               AnimationSequence = System.Windows.Controls.DataVisualization.Charting.AnimationSequence.Simultaneous,
            };
            chart.Series.Add(series);
         }
         // Keeps a single chart in the grid. Add returns the index that is reused on the next
         // call.
         if (lastAddedChildren != -1)
            ChartGrid.Children.RemoveAt(lastAddedChildren);
         lastAddedChildren = ChartGrid.Children.Add(chart);
      }

      private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
      {
      }
   }
}
