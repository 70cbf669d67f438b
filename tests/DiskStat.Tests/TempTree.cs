/*
 * Creates a uniquely named folder under the system temp path, with helpers that write zero-filled
 * files of an exact size, optionally with a set last-write time, and create subfolders, both
 * returning full paths; Dispose deletes the whole tree.
 */
using System;
using System.IO;

namespace DiskStat.Tests
{
    /// <summary>
    /// A folder tree made for one test and removed after it.
    /// </summary>
    public sealed class TempTree : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "diskstat-" + Guid.NewGuid().ToString("N"));

        public TempTree()
        {
            Directory.CreateDirectory(Root);
        }

        public string File(string relativePath, int length, DateTime? lastWrite = null)
        {
            string path = Path.Combine(Root, relativePath);
            // Parent folders are created first, so nested paths such as "zeta/inner.bin" work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, new byte[length]);
            if (lastWrite.HasValue)
                System.IO.File.SetLastWriteTime(path, lastWrite.Value);
            return path;
        }

        public string Folder(string relativePath)
        {
            // The full path returned here is what tests put into
            // Statistics.IgnoredFilesAndFolders.
            return Directory.CreateDirectory(Path.Combine(Root, relativePath)).FullName;
        }

        public void Dispose()
        {
            // The recursive flag removes the tree even when files remain in it.
            Directory.Delete(Root, true);
        }
    }
}
