/*
 * Holds one drive's scan results and turns them into ranked lists. During a scan,
 * ProcessStatistics collects files and folders into concurrent bags and records folder sizes. Sort
 * then rebuilds the per-tag lists and the per-extension count and size tables from those bags and
 * orders them; ProcessDirectoryListing and the chart read the first ten entries afterwards.
 * PrepareRecalculation resets a drive before a new pass, and the Stop flag lets each phase abandon
 * its work early. Static members hold the tag names, their comparisons, the localized titles and
 * the sorting options shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using DiskStat.Properties;

namespace DiskStat
{
   public class Statistics
   {
      /// <summary>
      /// Maps a folder's full path to the size reported for it. ResetStatistics leaves it
      /// untouched.
      /// </summary>
      public ConcurrentDictionary<string, long> FolderSizes
      {
         get
         {
            return _folderSizes;
         }

         set
         {
            _folderSizes = value;
         }
      }

      /// <summary>
      /// Holds one entry per StatisticTags key, pairing the list to display with the comparison
      /// Sort orders it by.
      /// </summary>
      public Dictionary<string, KeyValuePair<List<FileAndFolderInfo>, Comparison<FileAndFolderInfo>>> Statistic = new Dictionary<string, KeyValuePair<List<FileAndFolderInfo>, Comparison<FileAndFolderInfo>>>();

      /// <summary>
      /// Both extension tables are keyed by lower-cased extension. For example, "A.TXT" of 100
      /// bytes and "b.txt" of 50 bytes give ".txt" a count of 2 and a size of 150.
      /// </summary>
      public Dictionary<string, long> FileExtensionCount = new Dictionary<string, long>();

      public Dictionary<string, long> FileExtensionSize = new Dictionary<string, long>();

      /// <summary>
      /// Raw scan results that Sort reads. On reset the bags are replaced rather than cleared.
      /// </summary>
      public ConcurrentBag<FileAndFolderInfo> StatisticCollectionFile = new ConcurrentBag<FileAndFolderInfo>();
      public ConcurrentBag<FileAndFolderInfo> StatisticCollectionFolder = new ConcurrentBag<FileAndFolderInfo>();

      private ConcurrentDictionary<string, long> _folderSizes = new ConcurrentDictionary<string, long>();

      public static string CurrentDrive = "Global";

      public static Dictionary<string, string> StatisticsLocalization;

      /// <summary>
      /// When true, the comparisons place the larger Length first; when false, the smaller.
      /// </summary>
      public static bool SortAscending = true;

      #region static constructor and constant values
      public const string TopFilesBySize = "TopFilesBySize";
      public const string TopFoldersBySize = "TopFoldersBySize";

      /// <summary>
      /// Each comparison compares Length and swaps its operands according to SortAscending, which
      /// is read at sort time.
      /// </summary>
      public static readonly Dictionary<string, Comparison<FileAndFolderInfo>> StatisticTags = new Dictionary<string, Comparison<FileAndFolderInfo>> {
                                                                                                                                                    {
                                                                                                                                                       TopFilesBySize, delegate (FileAndFolderInfo x, FileAndFolderInfo y) {
                                                                                                                                                          return !SortAscending ? x.Length.CompareTo(y.Length) : y.Length.CompareTo(x.Length);
                                                                                                                                                       }
                                                                                                                                                    },
                                                                                                                                                    {
                                                                                                                                                       TopFoldersBySize, delegate (FileAndFolderInfo x, FileAndFolderInfo y) {
                                                                                                                                                          return !SortAscending ? x.Length.CompareTo(y.Length) : y.Length.CompareTo(x.Length);
                                                                                                                                                       }
                                                                                                                                                    },
                                                                                                                                                 };

      /// <summary>
      /// Full paths kept out of the ranked lists. If this is null, nothing is excluded.
      /// </summary>
      public static StringCollection IgnoredFilesAndFolders = Settings.Default.IgnoredFilesAndFolders;

      /// <summary>
      /// Unless this is All, files whose date type differs are left out of the file list and the
      /// extension tables. Folders are not filtered by it.
      /// </summary>
      public static FileAndFolderInfo.DateType SortingDateType = FileAndFolderInfo.DateType.All;

      static Statistics()
      {
         // Set before the resource strings below are read, so the titles come from the installed
         // culture.
         Thread.CurrentThread.CurrentUICulture = App.GetInstalledCulture();

         // Its four keys define which tags IsStatisticFolder accepts. These include the two
         // extension tags, which have no entry in Statistic.
         StatisticsLocalization = new Dictionary<string, string> {
                                                                    { TopFilesBySize, Resources.BiggestFilesText },
                                                                    { TopFoldersBySize, Resources.BiggestFoldersText },
                                                                    { "FileExtensionSize", Resources.FiletypesBySizeText },
                                                                    { "FileExtensionCount", Resources.FileTypesByCountText },
                                                                 };
      }
      #endregion

      /// <summary>
      /// Checked at every loop step in Sort and at the start of both ProcessStatistics overloads.
      /// PrepareRecalculation clears it.
      /// </summary>
      public bool Stop = false;

      /// <summary>
      /// Counted with Interlocked and reset by ResetStatistics. The counts include ignored entries,
      /// because they are incremented before the ignore check.
      /// </summary>
      public int Files = 0;
      public int Folders = 0;

      public Statistics()
      {
         foreach (var tag in StatisticTags)
         {
            Statistic.Add(tag.Key, new KeyValuePair<List<FileAndFolderInfo>, Comparison<FileAndFolderInfo>>(new List<FileAndFolderInfo>(), tag.Value));
         }
         FileExtensionCount.Clear();
         FileExtensionSize.Clear();
      }

      public void ResetStatistics()
      {
         foreach (var tag in StatisticTags)
         {
            // The lists are cleared in place, so the Statistic pairs and their comparisons
            // survive.
            Statistic[tag.Key].Key.Clear();
         }

         StatisticCollectionFile = new ConcurrentBag<FileAndFolderInfo>();
         StatisticCollectionFolder = new ConcurrentBag<FileAndFolderInfo>();

         FileExtensionCount.Clear();
         FileExtensionSize.Clear();

         Files = 0;
         Folders = 0;
      }

      /// <summary>
      /// Calculate's start: the drive keeps its recorded folder sizes, while its lists, tallies and
      /// counts start anew; a drive without statistics gets new ones.
      /// </summary>
      public static void PrepareRecalculation(string drive)
      {
         Statistics statistics;
         if (!Folder.DriveStatistics.TryGetValue(drive, out statistics))
            Folder.DriveStatistics[drive] = statistics = new Statistics();
         else
            statistics.ResetStatistics();
         // Cleared after the reset, so a Stop left over from an earlier pass doesn't end the new
         // one at once.
         statistics.Stop = false;
      }

      public bool SortInProgress = false;

      public void Sort()
      {
         // A second call while one is running returns at once. Every early exit below resets the
         // flag so that a later call can run.
         if (SortInProgress)
            return;

         SortInProgress = true;

         UserNotify.InvokeUserNotify(UserNotify.Notify.SortProgressText, 0, 0, Resources.SortFilesStatusText);
         // Clear all stato collections
         foreach (var tag in StatisticTags)
         {
            if (Stop)
            {
               SortInProgress = false;
               return;
            }
            Statistic[tag.Key].Key.Clear();
         }
         FileExtensionCount.Clear();
         FileExtensionSize.Clear();

         foreach (var file in StatisticCollectionFile)
         {
            // A stop here leaves the lists and tables only partly rebuilt.
            if (Stop)
            {
               SortInProgress = false;
               return;
            }
            // Only files go through the date filter. Each accepted file lands in the top-files
            // list and updates both extension tables.
            if (SortingDateType == FileAndFolderInfo.DateType.All || SortingDateType == file.FileOrFolderDateType)
            {
               Statistic[TopFilesBySize].Key.Add(file);
               if (!FileExtensionCount.ContainsKey(file.FsInfo.Extension.ToLower()))
               {
                  FileExtensionCount.Add(file.FsInfo.Extension.ToLower(), 1);
               }
               else
               {
                  FileExtensionCount[file.FsInfo.Extension.ToLower()]++;
               }
               if (!FileExtensionSize.ContainsKey(file.FsInfo.Extension.ToLower()))
               {
                  FileExtensionSize.Add(file.FsInfo.Extension.ToLower(), file.FsInfo.Length);
               }
               else
               {
                  FileExtensionSize[file.FsInfo.Extension.ToLower()] += file.FsInfo.Length;
               }
            }
         }

         UserNotify.InvokeUserNotify(UserNotify.Notify.SortProgressText, 0, 0, Resources.SortFoldersStatusText);

         foreach (var folder in StatisticCollectionFolder)
         {
            if (Stop)
            {
               SortInProgress = false;
               return;
            }
            Statistic[TopFoldersBySize].Key.Add(folder);
         }

         // Sort Statistic Collections into neede order
         UserNotify.InvokeUserNotify(UserNotify.Notify.SortProgressText, 0, 0, Resources.CalcTopX);
         foreach (var tag in StatisticTags)
         {
            if (Stop)
            {
               SortInProgress = false;
               return;
            }
            // Orders each tag's list with its own comparison, so with SortAscending true the
            // largest items come first.
            Statistic[tag.Key].Key.Sort(tag.Value);
         }

         // Rebuilt by inserting entries in descending value order. The chart and
         // ProcessDirectoryListing take the first ten entries they enumerate.
         FileExtensionSize = FileExtensionSize.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
         FileExtensionCount = FileExtensionCount.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);

         SortInProgress = false;
      }

      public void ProcessStatistics(NativeFsInfo fileInfo)
      {
         if (Stop)
         {
            SortInProgress = false;
            return;
         }
         // The counter is bumped before the ignore test, and the UI is told only on every
         // hundredth file.
         Interlocked.Increment(ref Files);
         if (Files % 100 == 0)
            UserNotify.InvokeUserNotify(UserNotify.Notify.SetFiles, Files, 0, "", true);

         if (IgnoredFilesAndFolders != null)
            if (IgnoredFilesAndFolders.Contains(fileInfo.FullName))
               return;

         StatisticCollectionFile.Add(new FileAndFolderInfo(fileInfo, "Top10"));
      }

      public void ProcessStatistics(Folder folderInfo)
      {
         if (Stop)
         {
            SortInProgress = false;
            return;
         }
         // A path seen again overwrites the stored size and is reported through NotifyException
         // rather than being added twice.
         if (FolderSizes.ContainsKey(folderInfo.FullPath))
         {
            FolderSizes[folderInfo.FullPath] = folderInfo.FolderSize;
            UserNotify.NotifyException("FolderSizes contains already" + folderInfo.FullPath + Environment.NewLine);
         }
         else
            FolderSizes.TryAdd(folderInfo.FullPath, folderInfo.FolderSize);
         Interlocked.Increment(ref Folders);
         if (Folders % 100 == 0)
            UserNotify.InvokeUserNotify(UserNotify.Notify.SetFolders, Folders, 0, "", true);

         if (IgnoredFilesAndFolders != null)
            if (folderInfo.DirectoryInfo != null)
               if (IgnoredFilesAndFolders.Contains(folderInfo.DirectoryInfo.FullName))
                  return;

         // Only folders that have a DirectoryInfo and are not reparse points enter the ranking, so
         // linked folders are not listed. Their size is still recorded above.
         if (folderInfo.DirectoryInfo != null)
            if (!folderInfo.DirectoryInfo.Attributes.HasFlag(System.IO.FileAttributes.ReparsePoint))
               StatisticCollectionFolder.Add(new FileAndFolderInfo(folderInfo.FsInfo, null, null, "Top10"));
      }

      public ObservableCollection<FileAndFolderInfo> ProcessDirectoryListing(string folderName)
      {
         ObservableCollection<FileAndFolderInfo> listing = new ObservableCollection<FileAndFolderInfo>();

         // The two list tags return a copy of at most the first ten items. An empty list yields an
         // empty collection.
         if (Statistic.ContainsKey(folderName))
         {
            int max = Statistic[folderName].Key.Count;
            if (max > 10)
               max = 10;
            if (max == 0)
               return new ObservableCollection<FileAndFolderInfo>();
            return new ObservableCollection<FileAndFolderInfo>(Statistic[folderName].Key.GetRange(0, max));
         }

         int processed = 0;
         if (folderName == "FileExtensionCount")
         {
            foreach (var item in FileExtensionCount)
            {
               if (processed == 10)
                  break;
               // Each extension becomes a pseudo entry named after the extension. Its Length holds
               // the count here and the byte total in the branch below.
               NativeFsInfo fsInfo = new NativeFsInfo(new Native.Win32FindData(), item.Key) {
                  Length = item.Value,
               };
               listing.Add(new FileAndFolderInfo(fsInfo, "FileExtensionCount")); processed++;
            }
         }
         if (folderName == "FileExtensionSize")
         {
            foreach (var item in FileExtensionSize)
            {
               if (processed == 10)
                  break;
               NativeFsInfo fsInfo = new NativeFsInfo(new Native.Win32FindData(), item.Key) {
                  Length = item.Value,
               };
               listing.Add(new FileAndFolderInfo(fsInfo, "FileExtensionSize")); processed++;
            }
         }

         // Any name other than the four known tags returns an empty collection.
         return listing;
      }

      public static bool IsStatisticFolder(string folderName)
      {
         return StatisticsLocalization != null ? StatisticsLocalization.ContainsKey(folderName) : false;
      }
   }
}
