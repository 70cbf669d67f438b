/*
 * Code-behind for a WPF view that pairs a folder tree (DiskStatTree) with a detail list
 * (DiskStatList). The constructor publishes the instance through a static field and hooks the
 * list's item changes, so that each change records the tree's selected folder in the history and
 * redraws the folder chart. Context-menu handlers act on the list's selected item: ignore,
 * recalculate, open, explore or move to the recycle bin. Header clicks re-sort the list and move
 * the sort adorner, and tree selection switches between statistic views and drive folders before
 * refreshing the chart.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DiskStat.Properties;

namespace DiskStat
{
    public partial class Content
    {
        /// <summary>
        /// Remembers the current sort header and its adorner so the next click can remove the old
        /// arrow and choose the direction; both stay null until the first header click.
        /// </summary>
        GridViewColumnHeader _activeSortColumnHeader = null;
        SortAdorner _activeSortAdorner = null;

        /// <summary>
        /// Set to the most recently constructed Content, so other classes and
        /// NavigateInSelectedFolder can reach the instance.
        /// </summary>
        public static Content ThisContent;

        public Content()
        {
            InitializeComponent();
            ThisContent = this;

            ((INotifyCollectionChanged) DiskStatList.Items).CollectionChanged += ListView_CollectionChanged;

            DiskStatTree.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Runs on any change to the list's items; it does nothing when the tree's selection is not
        /// a Folder.
        /// </summary>
        void ListView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var folder = DiskStatTree.SelectedItem as Folder;
            if (folder == null)
                return;

            Folder.FolderHistory.Add(folder);
            FolderChart.ThisChart.ChartForSelectedFolder();
        }

        public void listViewHeader_Click(object sender, RoutedEventArgs e)
        {
            var column = sender as GridViewColumnHeader;
            if (column == null)
                return;

            var sortString = column.Tag.ToString();

            if (_activeSortColumnHeader != null)
            {
                AdornerLayer.GetAdornerLayer(_activeSortColumnHeader).Remove(_activeSortAdorner);
                DiskStatList.Items.SortDescriptions.Clear();
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            // Clicking the same header while it is ascending gives descending; every other case
            // gives ascending. Clicking Size three times gives ascending, then descending, then
            // ascending.
            if (Equals(_activeSortColumnHeader, column) && _activeSortAdorner.Direction == newDir)
                newDir = ListSortDirection.Descending;

            _activeSortColumnHeader = column;
            _activeSortAdorner = new SortAdorner(_activeSortColumnHeader, newDir);

            AdornerLayer.GetAdornerLayer(this._activeSortColumnHeader).Add(_activeSortAdorner);
            // Level is the primary key, so rows stay grouped by Level and the clicked column
            // orders them within each group.
            DiskStatList.Items.SortDescriptions.Add(new SortDescription("Level", newDir));
            DiskStatList.Items.SortDescriptions.Add(new SortDescription(sortString, newDir));
        }

        void Ignore_OnClick(object sender, RoutedEventArgs e)
        {
            if (DiskStatList.SelectedIndex <= -1)
                return;

            var selectedFileOrFolder = (FileAndFolderInfo) DiskStatList.SelectedItem;
            // Creates the ignore list lazily and places the same collection in both the settings
            // and Statistics, so the Add below is what Settings.Default.Save writes out.
            if (Statistics.IgnoredFilesAndFolders == null)
            {
                Settings.Default.IgnoredFilesAndFolders = new StringCollection();
                Statistics.IgnoredFilesAndFolders = Settings.Default.IgnoredFilesAndFolders;
            }

            if (selectedFileOrFolder.FsInfo != null)
                Statistics.IgnoredFilesAndFolders.Add(selectedFileOrFolder.FsInfo.FullName);

            Settings.Default.Save();
            // The item is only flagged after saving; it is not removed from the list here.
            selectedFileOrFolder.Ignored = true;
        }

        void Calc_OnClick(object sender, RoutedEventArgs e)
        {
            if (DiskStatList.SelectedIndex <= -1)
                return;

            var fileOrFolder = (FileAndFolderInfo) DiskStatList.SelectedItem;
            var mWin = MainWindow.ThisWindow;
            // FirstFolder is cleared before the parent check, so it is cleared even when nothing
            // is recalculated.
            Folder.FirstFolder = null;
            if (fileOrFolder.ParentFolderInfo == null)
                return;

            Folder.Stop = false;
            // The first three characters give the drive root; "C:\Users\x" becomes "C:\". The path
            // must be at least three characters long.
            Statistics.PrepareRecalculation(fileOrFolder.ParentFolderInfo.FullPath.Substring(0, 3));
            fileOrFolder.ParentFolderInfo.CalculateFolderSize(mWin, mWin.CalcFinish, null);
        }

        /// <summary>
        /// A double click opens the selected item, and so does a string sender with null arguments,
        /// which lets other code trigger Open without a mouse event.
        /// </summary>
        public void listView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((e != null && e.ClickCount == 2) || sender is string)
                Open_OnClick(null, null);
        }

        /// <summary>
        /// Expands the tree's selected folder and then selects its child node whose data is the
        /// list item's FolderInfo, so the tree follows into the folder opened in the list. Any
        /// exception, such as a missing container, is swallowed.
        /// </summary>
        void NavigateInSelectedFolder()
        {
            try
            {
                var treeViewItem = TreeViewHelper.ContainerFromItem(ThisContent.DiskStatTree, ThisContent.DiskStatTree.SelectedItem);
                treeViewItem.IsExpanded = true;
                treeViewItem.IsSelected = true;
                // Forces layout so child containers are generated before ScrollToIndex and
                // ContainerFromItem look them up.
                UpdateLayout();
                TreeViewHelper.ScrollToIndex(treeViewItem, DiskStatList.SelectedIndex);
                var subTreeViewItem = treeViewItem.ItemContainerGenerator.ContainerFromItem(
                    (DiskStatList.SelectedItem as FileAndFolderInfo).FolderInfo) as TreeViewItem;
                if (subTreeViewItem == null)
                    return;

                subTreeViewItem.IsExpanded = true;
                subTreeViewItem.IsSelected = true;
                UpdateLayout();
            }
            catch
            {
            }
        }

        void Open_OnClick(object sender, RoutedEventArgs e)
        {
            if (DiskStatList.SelectedIndex <= -1)
                return;

            var selectedFileOrFolder = (FileAndFolderInfo) DiskStatList.SelectedItem;
            if (selectedFileOrFolder.FsInfo == null)
                return;
            // A folder is opened by navigating the tree, while a file is started as a process
            // below; File.Exists is false for a directory, so only one branch acts.
            if (Directory.Exists(selectedFileOrFolder.FsInfo.FullName))
            {
                NavigateInSelectedFolder();
            }

            try
            {
                if (File.Exists(selectedFileOrFolder.FsInfo.FullName))
                {
                    // Starts the file path as a process, and any failure to start it is ignored.
                    var proc = new Process();
                    proc.StartInfo.FileName = selectedFileOrFolder.FsInfo.FullName;
                    proc.Start();
                }
            }
            catch
            {
            }
        }

        void Explore_OnClick(object sender, RoutedEventArgs e)
        {
            if (DiskStatList.SelectedIndex <= -1)
                return;

            var selectedFileOrFolder = (FileAndFolderInfo) DiskStatList.SelectedItem;
            if (selectedFileOrFolder.FsInfo == null)
                return;
            // Opens the folder that contains the item, which for a folder is its parent;
            // "C:\a\b.txt" gives "C:\a".
            string path = Path.GetDirectoryName(selectedFileOrFolder.FsInfo.FullName);
            if (Directory.Exists(path))
            {
                var proc = new Process();
                proc.StartInfo.FileName = path;
                proc.Start();
            }
        }

        void SafeDelete_Onclick(object sender, RoutedEventArgs e)
        {
            if (DiskStatList.SelectedIndex <= -1)
                return;

            var selectedFileOrFolder = (FileAndFolderInfo) DiskStatList.SelectedItem;
            if (selectedFileOrFolder.FsInfo == null)
                return;
            // The tree's selection is cast as the parent Folder and refreshed after the move, so
            // the list reflects the removal.
            var parentFolder = (Folder) DiskStatTree.SelectedItem;
            FileOperation.MoveToRecycleBin(selectedFileOrFolder.FsInfo.FullName);
            parentFolder.Refresh();
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            var folder = DiskStatTree.SelectedItem as Folder;
            if (folder == null)
                return;
            // The "Top10" node is skipped entirely: no chart refresh and no history entry.
            if (folder.FullPath == "Top10")
                return;

            // Statistic folders are pseudo-nodes whose FullPath is a key such as "TopFilesBySize".
            // Selecting one refreshes the chart for the current drive and calls the matching
            // navigation handler with an empty-string sender.
            var statisticFolder = Statistics.IsStatisticFolder(folder.FullPath);
            string firstPath = Folder.FirstFolder != null ? Folder.FirstFolder.FullPath : "";
            
            if (statisticFolder)
            {
                ChartControl.ThisChart.RefreshChart(firstPath, folder.FullPath, Statistics.CurrentDrive);

                switch (folder.FullPath)
                {
                    case ("TopFilesBySize"):
                        NavigationControl.ThisControl.FilesBySize_OnClick("", null);
                        break;
                    case ("TopFoldersBySize"):
                        NavigationControl.ThisControl.FoldersBySize_OnClick("", null);
                        break;
                    case ("FileExtensionSize"):
                        NavigationControl.ThisControl.FileTypesBySize_OnClick("", null);
                        break;
                    case ("FileExtensionCount"):
                        NavigationControl.ThisControl.FileTypesByCount_OnClick("", null);
                        break;
                }
            }
            else
            {
                // the current drive is taken from the folder path
                Statistics.CurrentDrive = folder.FullPath.Substring(0, 3);
            }

            // Both statistic and drive folders are recorded in the history.
            Folder.FolderHistory.Add(folder);

            // A statistic folder passes its key and the current drive. A real folder passes null
            // and its own drive root, so "D:\Games" gives "D:\". Statistic folders therefore
            // refresh the chart twice.
            var stringFolderPath = statisticFolder ? folder.FullPath : null;
            string statString = !statisticFolder
                                    ? folder.FullPath.Substring(0, 3)
                                    : Statistics.CurrentDrive;
            ChartControl.ThisChart.RefreshChart(firstPath, stringFolderPath, statString);
        }
    }
}
