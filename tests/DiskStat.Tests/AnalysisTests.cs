/*
 * Drives the folder analysis on a temporary tree the way the navigation bar and the list do, but
 * with no window, and checks counts, sizes, shares and texts. Completion is observed only through
 * the Complete notice, which Notify turns into a signal on an AutoResetEvent that each test waits
 * on with a timeout. Folder and Statistics keep their state in statics, so Dispose resets the stop
 * flag, the first folder, the callback and the root's file system watcher after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DiskStat.Tests
{
    /// <summary>
    /// Runs the analysis as the navigation bar's Analyze and Stop and the list's Calculate do.
    /// </summary>
    public class AnalysisTests : IDisposable
    {
        readonly TempTree _tree = new TempTree();
        /// <summary>
        /// Each WaitOne consumes one Set, so every analysis or recalculation in a test must send
        /// its own Complete.
        /// </summary>
        readonly AutoResetEvent _complete = new AutoResetEvent(false);
        readonly string _drive;

        public AnalysisTests()
        {
            // The first three characters, such as "C:\", key the drive's statistics as
            // NavigationControl does.
            _drive = _tree.Root.Substring(0, 3);
        }

        public void Dispose()
        {
            Folder.Stop = false;
            Folder.FirstFolder = null;
            UserNotify._userNotify = null;
            FileSystemWatcher watcher;
            // Disposing the watcher of the root stops its events before the tree under it is
            // deleted.
            if (Folder.FileSystemWatchers.TryGetValue(_tree.Root, out watcher))
            {
                watcher.Dispose();
                Folder.FileSystemWatchers.Remove(_tree.Root);
            }
            _tree.Dispose();
        }

        void Notify(UserNotify.Notify notify, long p1, long p2, string p3, object param)
        {
            if (notify == UserNotify.Notify.Complete)
                _complete.Set();
        }

        static void Calculate(Folder folder, UserNotify.UserNotifyDelegate notify)
        {
            folder.CalculateFolderSize(null, notify, null);
        }

        /// <summary>
        /// The steps of NavigationControl.AnalyzeButton_Click.
        /// </summary>
        Folder Analyze(string path)
        {
            var folder = new Folder(path, null, null);
            Folder.Stop = false;
            Folder.FirstFolder = null;
            Statistics.CurrentDrive = _drive;
            Folder.DriveStatistics[_drive] = new Statistics();
            // CalculateFolderSize can return before the work ends, so the tests wait on _complete
            // rather than on this task.
            Task.Run(() => Calculate(folder, Notify)).Wait();
            return folder;
        }

        /// <summary>
        /// The steps of Content.Calc_OnClick for the selected row.
        /// </summary>
        void Recalculate(FileAndFolderInfo row)
        {
            Folder.FirstFolder = null;
            Folder.Stop = false;
            Statistics.PrepareRecalculation(_drive);
            Task.Run(() => Calculate(row.ParentFolderInfo, Notify)).Wait();
        }

        [Fact]
        public void AnalyzeCountsFilesAndFoldersAndSharesAndCompletes()
        {
            _tree.File("a.txt", 1000);
            _tree.File("sub/b.txt", 2000);
            _tree.File("sub/deep/c.txt", 1000);
            _tree.Folder("empty");

            var folder = Analyze(_tree.Root);
            Assert.True(_complete.WaitOne(10000));
            // Three folders are sub, deep and empty; the 4000 bytes are 1000 + 2000 + 1000.
            Assert.Equal(3, folder.FileCount);
            Assert.Equal(3, folder.FolderCount);
            Assert.Equal(4000, folder.FolderSize);
            // Sub holds b.txt and c.txt, 3000 of 4000 bytes, which is 75 percent.
            Assert.Equal(75, folder.SubFolders.Single(f => f.Name == "sub").Relation);
            var rows = folder.FilesAndFolders.ToDictionary(f => f.Name);
            // 3000 bytes divided by 1024 is 2.9296..., shown as 2.93 KB; sub counts deep's file
            // and deep itself.
            Assert.Equal("2.93 KB", rows["sub"].LengthText);
            Assert.Equal("2", rows["sub"].FileCountText);
            Assert.Equal("1", rows["sub"].FolderCountText);
            Assert.Equal("0 B", rows["empty"].LengthText);

            // A folder without subfolders completes as well.
            Analyze(Path.Combine(_tree.Root, "sub", "deep"));
            Assert.True(_complete.WaitOne(10000));
        }

        [Fact]
        public void StopEndsAnAnalysisWithoutCompleteAndANewOneCompletes()
        {
            // Three nested folders each, 900 in all, give enough work for the stop to land before
            // the analysis ends.
            for (int i = 0; i < 300; i++)
                _tree.Folder(Path.Combine("f" + i, "a", "b"));

            Analyze(_tree.Root);
            Folder.Stop = true;
            Folder.DriveStatistics[_drive].Stop = true;
            // Sets the same two flags as StopAnalysis; no Complete within three seconds shows a
            // stopped run never sends it.
            Assert.False(_complete.WaitOne(3000));

            Analyze(_tree.Folder("f7"));
            Assert.True(_complete.WaitOne(10000));
        }

        [Fact]
        public void CalculateCompletesOnADriveNotAnalysedAndAfterAStopAndCountsEachFileOnce()
        {
            _tree.File("big.iso", 300000);
            _tree.File("sub/one.txt", 10);
            _tree.File("sub/two.txt", 20);
            _tree.File("sub/deep/three.txt", 30);
            // Starts from a drive with no statistics and a stop flag left set, both of which
            // Recalculate has to overcome.
            Folder.DriveStatistics.Remove(_drive);
            Folder.Stop = true;
            var row = new Folder(_tree.Root, null, null).FilesAndFolders.Single(f => f.Name == "sub");

            Recalculate(row);
            Assert.True(_complete.WaitOne(10000));
            // Only sub's three files count: 10 + 20 + 30 = 60 bytes.
            Assert.Equal("60 B", row.LengthText);

            Recalculate(row);
            Assert.True(_complete.WaitOne(10000));
            var statistics = Folder.DriveStatistics[_drive];
            // After a second recalculation each file still appears once, so a repeated run must
            // not add files twice.
            Assert.Equal(new[] { "big.iso", "one.txt", "three.txt", "two.txt" },
                statistics.ProcessDirectoryListing(Statistics.TopFilesBySize).Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(4, statistics.Files);
            Assert.Equal(new[] { ".txt 3", ".iso 1" },
                statistics.ProcessDirectoryListing("FileExtensionCount").Select(f => f.Name + " " + f.LengthText));
        }

        [Fact]
        public void CalculateWhileTheLiveUpdateListsAFolderAgainCountsEveryFileAndCompletes()
        {
            for (int i = 0; i < 3000; i++)
                _tree.File(Path.Combine("many", i + ".txt"), 0);
            _tree.File("other/one.txt", 1);
            var folder = Analyze(_tree.Root);
            Assert.True(_complete.WaitOne(20000));
            var row = folder.FilesAndFolders.Single(f => f.Name == "many");

            for (int round = 0; round < 5; round++)
            {
                // Rewrites a file that already exists, so the count stays at 3000 in many plus
                // one.txt; the pause lets the live update start before the recalculation.
                _tree.File(Path.Combine("many", round + ".txt"), 0);
                Thread.Sleep(300);
                Recalculate(row);
                Assert.True(_complete.WaitOne(20000));
                Assert.Equal(3001, folder.FileCount);
                // Every other file is empty, so one.txt's single byte is the whole size.
                Assert.Equal(1, folder.FolderSize);
            }
        }
    }
}
