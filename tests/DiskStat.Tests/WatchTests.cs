/*
 * Tests live updates after a file change. Each test builds a tree holding sub/first.txt, makes it
 * the first folder of the current drive with a fresh Statistics, marks it analysed and runs
 * WatchChanges. Each test then writes files and polls the listing of the single subfolder until
 * the change appears. Dispose disposes and removes the watcher that WatchChanges registers under
 * the root, and clears FirstFolder.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DiskStat.Tests
{
    public class WatchTests : IDisposable
    {
        readonly TempTree _tree = new TempTree();
        readonly Folder _folder;

        public WatchTests()
        {
            _tree.File("sub/first.txt", 1);
            _folder = new Folder(_tree.Root, null, null);
            Statistics.CurrentDrive = _tree.Root.Substring(0, 3);
            Folder.DriveStatistics[Statistics.CurrentDrive] = new Statistics();
            // The listing is read once before watching starts and holds just first.txt.
            Assert.Single(Listing(_folder));
            _folder.Analyzed = true;
            Folder.FirstFolder = _folder;
            // The constructor blocks until WatchChanges returns, so the watcher exists in
            // FileSystemWatchers before any test writes and before Dispose looks it up.
            Task.Run(() => _folder.WatchChanges()).Wait();
        }

        public void Dispose()
        {
            Folder.FileSystemWatchers[_tree.Root].Dispose();
            Folder.FileSystemWatchers.Remove(_tree.Root);
            Folder.FirstFolder = null;
            _tree.Dispose();
        }

        [Fact]
        public void FileCreatedInAWatchedTreeShowsInItsFolderListing()
        {
            _tree.File("sub/second.txt", 1);
            Assert.True(WaitFor(() => Listing(_folder).Any(f => f.Name == "second.txt")));

            // A changed file has the folder that holds it listed again.
            _tree.File("sub/first.txt", 500);
            Assert.True(WaitFor(() => Listing(_folder).Any(f => f.Name == "first.txt" && f.FsInfo.Length == 500)));
        }

        [Fact]
        public void LiveUpdateGoesOnAfterNoFirstFolderAndADriveWithoutStatistics()
        {
            // The worker polls once a second, so each state is seen at least once.
            Folder.FirstFolder = null;
            Thread.Sleep(2000);
            Folder.FirstFolder = _folder;
            string drive = Statistics.CurrentDrive;
            // "Q:\\" has no entry in DriveStatistics, so the worker meets a drive without
            // statistics.
            Statistics.CurrentDrive = "Q:\\";
            Thread.Sleep(2000);
            Statistics.CurrentDrive = drive;

            _tree.File("sub/later.txt", 1);
            Assert.True(WaitFor(() => Listing(_folder).Any(f => f.Name == "later.txt")));
        }

        static FileAndFolderInfo[] Listing(Folder folder)
        {
            // The root holds only "sub", so Single picks that folder and its listing is returned.
            return folder.SubFolders.ToArray().Single().FilesAndFolders.ToArray();
        }

        /// <summary>
        /// Polls for up to ten seconds; a listing read while the worker refills it counts as not yet.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            // After ten seconds WaitFor gives up and returns false, so a missed update makes the
            // Assert.True fail instead of hanging.
            while (clock.Elapsed.TotalSeconds < 10)
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (InvalidOperationException)
                {
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
