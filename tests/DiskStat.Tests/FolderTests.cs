/*
 * Tests that a Folder opened on a temporary tree lists its files and subfolders with their size,
 * extension and full path, and that a folder named "Top10" yields four fixed statistic nodes.
 * Parallel test runs are turned off for the assembly because these tests and the others share
 * static state such as Statistics.CurrentDrive and Folder.DriveStatistics.
 */
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiskStat.Tests
{
    public class FolderTests
    {
        [Fact]
        public void BrowsingListsFilesAndFoldersWithSymbolNamedFoldersFirst()
        {
            using (var tree = new TempTree())
            {
                tree.File("notes.txt", 1536);
                tree.File("zeta/inner.bin", 10);
                tree.Folder("alpha");
                tree.Folder("_links");
                // Passing null for the other two arguments opens the tree root as a top folder.
                var folder = new Folder(tree.Root, null, null);

                var listing = folder.FilesAndFolders;
                // The names are sorted ordinally before comparing, so listing order is not pinned
                // here; '_' sorts before lowercase letters, which puts "_links" first.
                Assert.Equal(new[] { "_links", "alpha", "notes.txt", "zeta" }, listing.Select(f => f.Name).OrderBy(n => n, System.StringComparer.Ordinal));
                var file = listing.Single(f => f.Name == "notes.txt");
                Assert.False(file.FsInfo.Attributes.HasFlag(FileAttributes.Directory));
                Assert.Equal(1536, file.FsInfo.Length);
                Assert.Equal(".txt", file.FsInfo.Extension);
                Assert.Equal(Path.Combine(tree.Root, "notes.txt"), file.FullName);
                // A null FolderInfo marks the entry as a file rather than a folder.
                Assert.Null(file.FolderInfo);

                var subFolders = folder.SubFolders;
                Assert.Equal(3, subFolders.Count);
                // Only the first place is pinned: the underscore folder comes first, while "alpha"
                // and "zeta" are compared after sorting.
                Assert.Equal("_links", subFolders[0].Name);
                Assert.Equal(new[] { "alpha", "zeta" }, subFolders.Skip(1).Select(f => f.Name).OrderBy(n => n));
                Assert.Same(folder, subFolders[0].Parent);
                Assert.Equal("inner.bin", subFolders.Single(f => f.Name == "zeta").FilesAndFolders.Single().Name);

                // A folder that cannot be opened lists nothing.
                Assert.Empty(new Folder(Path.Combine(tree.Root, "gone"), null, null).FilesAndFolders);
            }
        }

        [Fact]
        public void Top10HoldsTheStatisticNodesBeforeAnyDriveIsAnalysed()
        {
            Statistics.CurrentDrive = "Global";
            var top10 = new Folder("Top10", null, null);
            Assert.Equal(new[] { "Biggest Files", "Biggest Folders (by files)", "File types by total size", "FileTypesByCountText" },
                top10.SubFolders.Select(f => f.Name));
        }
    }
}
