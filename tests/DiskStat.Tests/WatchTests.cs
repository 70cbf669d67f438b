using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace DiskStat.Tests
{
    public class WatchTests
    {
        [Fact]
        public void FileCreatedInAWatchedTreeShowsInItsFolderListing()
        {
            using (var tree = new TempTree())
            {
                tree.File("sub/first.txt", 1);
                var folder = new Folder(tree.Root, null, null);
                Statistics.CurrentDrive = tree.Root.Substring(0, 3);
                Folder.DriveStatistics[Statistics.CurrentDrive] = new Statistics();
                Assert.Single(folder.SubFolders.Single().FilesAndFolders);
                folder.Analyzed = true;
                Folder.FirstFolder = folder;
                folder.WatchChanges();
                try
                {
                    tree.File("sub/second.txt", 1);
                    Assert.True(WaitFor(() => Listing(folder).Any(f => f.Name == "second.txt")));

                    // A changed file has the folder that holds it listed again.
                    tree.File("sub/first.txt", 500);
                    Assert.True(WaitFor(() => Listing(folder).Any(f => f.Name == "first.txt" && f.FsInfo.Length == 500)));
                }
                finally
                {
                    Folder.FileSystemWatchers[tree.Root].Dispose();
                    Folder.FileSystemWatchers.Remove(tree.Root);
                    Folder.FirstFolder = null;
                }
            }
        }

        static FileAndFolderInfo[] Listing(Folder folder)
        {
            return folder.SubFolders.ToArray().Single().FilesAndFolders.ToArray();
        }

        /// <summary>
        /// Polls for up to ten seconds; a listing read while the worker refills it counts as not yet.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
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
