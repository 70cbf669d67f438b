using System;
using System.IO;

namespace DiskStat
{
    /// <summary>
    /// One entry of a directory listing, built from the data FindFirstFileEx and FindNextFile
    /// hand back and the entry's full path.
    /// </summary>
    public class NativeFsInfo
    {
        public NativeFsInfo(Native.Win32FindData data, string fullPath)
        {
            FullName = fullPath;
            Attributes = data.dwFileAttributes;
            Length = ((long)data.nFileSizeHigh << 32) + data.nFileSizeLow;
            LastWriteTime = DateTime.FromFileTime(((long)(uint)data.ftLastWriteTime.dwHighDateTime << 32) + (uint)data.ftLastWriteTime.dwLowDateTime);
        }

        public FileAttributes Attributes { get; }

        public long Length { get; set; }

        public string FullName { get; }

        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        public string Extension
        {
            get { return Path.GetExtension(FullName); }
        }

        public DateTime LastWriteTime { get; }
    }
}
