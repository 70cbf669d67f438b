/*
 * Tests the Statistics collector against a temporary tree. Each test gets a fresh tree and
 * Statistics object, registered in Folder.DriveStatistics under the first three characters of the
 * tree root, and user notifications are captured in _notices. Items are fed through
 * ProcessStatistics, then Sort is called, and the results are read back with
 * ProcessDirectoryListing. Dispose resets the static settings the tests change, so later tests
 * start from the defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace DiskStat.Tests
{
    public class StatisticsTests : IDisposable
    {
        readonly TempTree _tree = new TempTree();
        readonly Statistics _statistics = new Statistics();
        readonly List<string> _notices = new List<string>();

        public StatisticsTests()
        {
            // The invariant culture keeps the decimal point in texts such as "4.69 KB" the same on
            // every machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Folder.DriveStatistics[_tree.Root.Substring(0, 3)] = _statistics;
            // Each notice is recorded as the notify key and the third parameter, for example
            // "SortProgressText:Sorting files".
            UserNotify._userNotify = (notify, p1, p2, p3, param) => _notices.Add(notify + ":" + p3);
        }

        public void Dispose()
        {
            UserNotify._userNotify = null;
            Statistics.IgnoredFilesAndFolders = null;
            Statistics.SortingDateType = FileAndFolderInfo.DateType.All;
            Statistics.SortAscending = true;
            _tree.Dispose();
        }

        void ProcessFiles()
        {
            // Only files are fed in, because a null FolderInfo means the entry is a file.
            foreach (var item in new Folder(_tree.Root, null, null).FilesAndFolders.Where(f => f.FolderInfo == null))
                _statistics.ProcessStatistics(item.FsInfo);
            // Listings only show processed items after Sort; the date test shows that changing a
            // setting without sorting leaves the lists unchanged.
            _statistics.Sort();
        }

        static string[] Rows(IEnumerable<FileAndFolderInfo> listing)
        {
            return listing.Select(f => f.Name + " " + f.LengthText).ToArray();
        }

        [Fact]
        public void TopListsHoldTheTenLargestFilesAndTheFileTypesByLowerCasedExtension()
        {
            string[] extensions = { ".txt", ".TXT", ".bin" };
            // This makes twelve files sized 100 to 1200 bytes. Indices 0, 3, 6 and 9 get ".txt",
            // 1, 4, 7 and 10 get ".TXT", and 2, 5, 8 and 11 get ".bin".
            for (int i = 0; i < 12; i++)
                _tree.File("f" + i + extensions[i % 3], 100 * (i + 1));
            // The ignored file is the largest at 5000 bytes, so its absence from the top list
            // shows the ignore list is honoured.
            Statistics.IgnoredFilesAndFolders = new StringCollection { _tree.File("ignored.txt", 5000) };

            ProcessFiles();

            var top = _statistics.ProcessDirectoryListing(Statistics.TopFilesBySize);
            // Range(3, 10) reversed gives sizes 1200 down to 300, the ten largest of the twelve,
            // largest first.
            Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => 100L * i), top.Select(f => f.Length));
            Assert.Equal(_tree.Root, top[0].Directory);
            // Both cases of ".txt" merge into one group: (1+4+7+10+2+5+8+11)×100 = 4800 bytes,
            // which is 4.6875 KB, shown as "4.69 KB". The ".bin" files total 3000 bytes, shown as
            // "2.93 KB".
            Assert.Equal(new[] { ".txt 4.69 KB", ".bin 2.93 KB" }, Rows(_statistics.ProcessDirectoryListing("FileExtensionSize")));
            Assert.Equal(new[] { ".txt 8", ".bin 4" }, Rows(_statistics.ProcessDirectoryListing("FileExtensionCount")));
            // The count is 13, so the ignored file is still counted even though it stays out of
            // the lists.
            Assert.Equal(13, _statistics.Files);
            Assert.Equal(new[] { "SortProgressText:Sorting files", "SortProgressText:Sorting folders", "SortProgressText:Top" }, _notices);
        }

        [Fact]
        public void DateFilterAndOrderTakeEffectOnTheNextSort()
        {
            _tree.File("new.log", 300);
            // The three files are dated now, ten days ago and two years ago. Their sizes of 300,
            // 200 and 100 make the size order match the age order.
            _tree.File("month.log", 200, DateTime.Now.AddDays(-10));
            _tree.File("old.dat", 100, DateTime.Now.AddYears(-2));
            ProcessFiles();
            Assert.Equal(new[] { "new.log", "month.log", "old.dat" }, _statistics.ProcessDirectoryListing(Statistics.TopFilesBySize).Select(f => f.Name));

            Statistics.SortingDateType = FileAndFolderInfo.DateType.LastDay;
            // Changing the filter alone leaves all three files listed until Sort runs again.
            Assert.Equal(3, _statistics.ProcessDirectoryListing(Statistics.TopFilesBySize).Count);
            _statistics.Sort();
            Assert.Equal(new[] { "new.log" }, _statistics.ProcessDirectoryListing(Statistics.TopFilesBySize).Select(f => f.Name));
            Assert.Equal(new[] { ".log 1" }, Rows(_statistics.ProcessDirectoryListing("FileExtensionCount")));

            Statistics.SortingDateType = FileAndFolderInfo.DateType.All;
            Statistics.SortAscending = false;
            _statistics.Sort();
            // With SortAscending false the file list is reversed, smallest first.
            Assert.Equal(new[] { "old.dat", "month.log", "new.log" }, _statistics.ProcessDirectoryListing(Statistics.TopFilesBySize).Select(f => f.Name));
            Assert.Equal(new[] { ".log 2", ".dat 1" }, Rows(_statistics.ProcessDirectoryListing("FileExtensionCount")));
        }

        [Fact]
        public void FoldersAreListedByTheirRecordedSizeAndARepeatedFolderIsReported()
        {
            _tree.Folder("small");
            _tree.Folder("large");
            // The skipped folder is the largest, so leaving it out of the top list shows the
            // ignore list applies to folders too.
            Statistics.IgnoredFilesAndFolders = new StringCollection { _tree.Folder("skipped") };
            var folders = new Folder(_tree.Root, null, null).SubFolders.ToDictionary(f => f.Name);
            folders["small"].FolderSize = 50;
            folders["large"].FolderSize = 2048;
            folders["skipped"].FolderSize = 4096;
            foreach (var folder in folders.Values)
                _statistics.ProcessStatistics(folder);
            _statistics.Sort();

            // A folder's recorded FolderSize is used: 2048 bytes is shown as "2 KB" and 50 bytes
            // as "50 B".
            Assert.Equal(new[] { "large 2 KB", "small 50 B" }, Rows(_statistics.ProcessDirectoryListing(Statistics.TopFoldersBySize)));
            // An ignored folder is kept out of the top list but its size is still recorded in
            // FolderSizes.
            Assert.Equal(4096, _statistics.FolderSizes[folders["skipped"].FullPath]);
            Assert.DoesNotContain(_notices, n => n.StartsWith("Exception"));

            folders["small"].FolderSize = 70;
            // Processing the same path a second time overwrites the stored size and sends an
            // "Exception" notice instead of throwing.
            _statistics.ProcessStatistics(folders["small"]);
            Assert.Equal(70, _statistics.FolderSizes[folders["small"].FullPath]);
            Assert.Contains(_notices, n => n.StartsWith("Exception:FolderSizes contains already"));
        }

        [Fact]
        public void RowTextsGiveUnitsAndNotAvailable()
        {
            var listing = new Folder(_tree.Root, null, null).FilesAndFolders;
            Assert.Empty(listing);
            _tree.File("half.bin", 1536);
            _tree.File("empty.bin", 0);
            _tree.Folder("sub");
            listing = new Folder(_tree.Root, null, null).FilesAndFolders;
            var rows = listing.ToDictionary(f => f.Name);

            Assert.Equal("1.5 KB", rows["half.bin"].LengthText);
            Assert.Equal("0 B", rows["empty.bin"].LengthText);
            Assert.Equal("", rows["half.bin"].FileCountText);
            Assert.Equal("N/A", rows["sub"].LengthText);
            Assert.Equal("N/A", rows["sub"].FileCountText);
            Assert.Equal("N/A", rows["sub"].FolderCountText);
            // Folder rows still read "N/A" once the drive's statistics are removed.
            Folder.DriveStatistics.Remove(_tree.Root.Substring(0, 3));
            Assert.Equal("N/A", rows["sub"].LengthText);
            File.Delete(rows["empty.bin"].FullName);
            // A row built from file info whose file has since been deleted shows "N/A" instead of
            // a size.
            Assert.Equal("N/A", new FileAndFolderInfo(rows["empty.bin"].FsInfo).LengthText);

            // 2048L << 40 is 2048 × 2^40 bytes, which shows as "2048 TB". A "FileExtensionSize"
            // row has no date text.
            var typeRow = new FileAndFolderInfo(new NativeFsInfo(new Native.Win32FindData(), ".iso") { Length = 2048L << 40 }, "FileExtensionSize");
            Assert.Equal("2048 TB", typeRow.LengthText);
            Assert.Equal("", typeRow.ModifiedDateText);
        }
    }
}
