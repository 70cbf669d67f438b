using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace DiskStat
{
    public static class FileOperation
    {
        /// <summary>
        /// Moves a file or a folder to the Windows recycle bin, from where it can be restored.
        /// </summary>
        public static void MoveToRecycleBin(string path)
        {
            if (Directory.Exists(path))
                FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            else
                FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }
    }
}
