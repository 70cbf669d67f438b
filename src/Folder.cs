/*
 * Models one node of a folder tree for a WPF view. A node with a null path is the root: it lists
 * every ready drive plus a "Top10" node. Directory nodes wrap a DirectoryInfo, and statistic-named
 * nodes take their listing from the per-drive Statistics. Sizes are computed bottom-up.
 * CalculateFolderSize sums a folder's files on a background thread and starts the same work on
 * each subfolder, and each child reports back through NotifyFinished. When the first folder
 * finishes, the statistics pass starts; it feeds folders and files into DriveStatistics and sorts
 * once a global countdown reaches zero. The first folder is also watched for changes, which a
 * polling worker applies after analysis. The static fields are shared by every instance.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media;

namespace DiskStat
{
    public class Folder : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the first CalculateFolderSize or CalculateFolderStatistic call that finds it
        /// null. It marks where the size pass ends and which folder gets a watcher and reports
        /// CurrentSize.
        /// </summary>
        public static Folder FirstFolder;
        /// <summary>
        /// Keyed by the first three characters of a path, such as "C:\" taken from "C:\Users". The
        /// statistics thread uses the indexer, so the drive's entry must exist before
        /// CalculateFolderStatistic runs.
        /// </summary>
        static public Dictionary<string, Statistics> DriveStatistics = new Dictionary<string, Statistics>();
        static public List<Folder> FolderHistory = new List<Folder>();
        /// <summary>
        /// Keyed by FullPath, so WatchChanges creates at most one watcher for a given path.
        /// </summary>
        static public Dictionary<string, FileSystemWatcher> FileSystemWatchers = new Dictionary<string, FileSystemWatcher>();
        static NotifyFilters NotifyFilters = NotifyFilters.FileName | NotifyFilters.DirectoryName |
           NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime |
           NotifyFilters.Security;
        /// <summary>
        /// Watcher events arrive on their own threads and the worker drains the queue on another,
        /// hence a concurrent queue. The same path can be queued many times, and each entry is
        /// processed.
        /// </summary>
        ConcurrentQueue<string> ChangedFilesystemObjectsQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Created only in WatchChanges, so only the watched folder has a running change worker.
        /// </summary>
        BackgroundWorker ProcessChangeQueueWorker = null;
        string _folderName = "";

        /// <summary>
        /// Guards _folderSize, because subfolders add their totals from their own threads through
        /// NotifyFinished.
        /// </summary>
        private readonly object _folderSizeLock = new object();

        public Folder()
        {
            // A null path makes the FullPath setter build the root listing of drives and "Top10".
            FullPath = null;
            _parent = null;
        }

        public Folder(string fullPath, Folder parent, NativeFsInfo dirFsInfo)
        {
            // The setter runs first and either creates DirectoryInfo or records a special name.
            // _folderName then keeps the raw path for every node, and the Name, FullPath and
            // IconPath getters compare it against the special names.
            FullPath = fullPath;
            _parent = parent;
            FsInfo = dirFsInfo;
            _folderName = fullPath;
        }

        /// <summary>
        /// Called once this folder's size is final. The first folder starts the statistics pass;
        /// every other folder hands its totals to its parent, which may in turn finish and cascade
        /// upward.
        /// </summary>
        private void NotifyParentOrEndCalculation()
        {
            if (FullPath == FirstFolder.FullPath)
            {
                UserNotify.InvokeUserNotify(UserNotify.Notify.Sorting, 0, 0);
                // The statistics pass counts down from the folder total gathered by the size pass
                // plus the first folder itself, one decrement per statistics thread.
                GlobalFolderCount = FirstFolder.FolderCount + 1;
                FirstFolder.CalculateFolderStatistic();
            }
            else if (_parent != null)
            {
                _parent.NotifyFinished(this);
            }
        }

        /// <summary>
        /// Countdown for the statistics pass, read and written only under _globalFolderCountLock
        /// once the pass runs.
        /// </summary>
        public static long GlobalFolderCount = 0;
        static object _globalFolderCountLock = new object();
        /// <summary>
        /// Shared cancel flag checked between steps of the size pass; a thread that sees it returns
        /// without notifying its parent.
        /// </summary>
        public static bool Stop = false;

        /// <summary>
        /// One statistics thread per folder. Each thread handles its own files and starts threads
        /// for its subfolders, so the work fans out down the tree.
        /// </summary>
        void _folderStatisticThread_DoWork(object sender, DoWorkEventArgs e)
        {
            string drive = FullPath.Substring(0, 3);

            System.Threading.Thread.CurrentThread.CurrentUICulture = App.CurrentCultureInfo;
            try
            {

            // Linked directories are marked analysed but not descended into; the finally block
            // still counts this thread down.
            if (DirectoryInfo.Attributes.HasFlag(FileAttributes.ReparsePoint)) //Directory is a link
            {
                Analyzed = true;
                return;
            }

            foreach(Folder subFolder in SubFolders)
            {
                // Each subfolder is recorded as a folder entry before it gets its own statistics
                // thread.
                DriveStatistics[drive].ProcessStatistics(subFolder);
                subFolder.CalculateFolderStatistic();
            }

            foreach (FileAndFolderInfo ff in FilesAndFolders)
            {
                // Only files go to the file statistics; directories were already handled above as
                // Folder objects.
                if (!ff.FsInfo.Attributes.HasFlag(FileAttributes.Directory))
                {
                    DriveStatistics[drive].ProcessStatistics(ff.FsInfo);
                }
            }

            }
            finally
            {
                // Decrementing and testing under one lock means exactly one thread sees zero, so
                // Sort and the Complete notification run once per pass.
                lock (_globalFolderCountLock)
                {
                    GlobalFolderCount--;
                    if (GlobalFolderCount == 0)
                    {
                        DriveStatistics[drive].Sort();
                        UserNotify.InvokeUserNotify(UserNotify.Notify.Complete, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the subfolder's thread, so several children can report at once; the size is
        /// added under its lock and the counts with Interlocked for that reason.
        /// </summary>
        private void NotifyFinished(Folder subFolder)
        {
            lock (_folderSizeLock)
            {
                FolderSize += subFolder.FolderSize;
            }
            System.Threading.Interlocked.Add(ref _folderCount, subFolder.FolderCount);
            System.Threading.Interlocked.Add(ref _fileCount, subFolder.FileCount);

            // True when the last outstanding subfolder reports, so percentages are computed only
            // from final sizes.
            if (System.Threading.Interlocked.Decrement(ref _currentFolderCount) <= 0)
            {
                //We have completed the size calculation of all subfolders, we can calculate the % of disk space consumed
                if (FolderSize != 0)
                {
                    double percent;
                    foreach (var f in _subFolders)
                    {
                        // The denominator includes this folder's own files. Example: own files
                        // 100, subfolders 50, 30 and 20 give FolderSize 200 and Relations 25, 15
                        // and 10.
                        percent = (f.FolderSize / (double)FolderSize);
                        f.Relation = Convert.ToInt32(percent * 100);
                    }
                }
                Analyzed = true;
                NotifyParentOrEndCalculation();
            }
        }
        /// <summary>
        /// Statistic nodes show a localised label, "Top10" shows its raw name, directories show
        /// their last segment, and the root shows "Computer".
        /// </summary>
        public string Name
        {
            get {
                if (Statistics.IsStatisticFolder(_folderName))
                    return Statistics.StatisticsLocalization[_folderName];
                else if (_folderName == "Top10")
                return _folderName;
                else
                return (DirectoryInfo != null) ? DirectoryInfo.Name : "Computer";
            }
        }

        /// <summary>
        /// Starts the size pass and returns at once. Optional arguments replace the shared
        /// UserNotify callback, window and parameter. Recursive calls pass none, so the values set
        /// by the first caller stay in place.
        /// </summary>
        public void CalculateFolderSize(MainWindow userWindow = null, UserNotify.UserNotifyDelegate userNotify = null, object userObject = null)
        {
            if (Statistics.IsStatisticFolder(FullPath)) return;
            //Set the call back function
            if ( userNotify != null) UserNotify._userNotify = userNotify;
            if ( userObject != null) UserNotify._userParam = userObject;
            if ((userWindow != null)) UserNotify._userWindow = userWindow;
            // The first call makes this folder the root of the pass, and only that folder gets a
            // file system watcher.
            if ( FirstFolder == null) FirstFolder = this;
            if (FirstFolder == this) WatchChanges();
            ThreadManager.StartThread(_folderThread_DoWork, null);
        }

        /// <summary>
        /// Watches this folder's tree with one watcher per path, kept when the same path is
        /// analysed again, and processes the queued changes on a worker.
        /// </summary>
        public void WatchChanges()
        {
            // Analysing the same path again keeps the existing watcher and does not start a second
            // worker.
            if (FileSystemWatchers.ContainsKey(FullPath)) return;
            FileSystemWatcher watcher = new FileSystemWatcher(FullPath) { NotifyFilter = NotifyFilters, IncludeSubdirectories = true };
            // All four events feed the same queue; for a rename, e.FullPath is the new name.
            watcher.Changed += Watcher_Changed;
            watcher.Created += Watcher_Changed;
            watcher.Deleted += Watcher_Changed;
            watcher.Renamed += Watcher_Changed;
            watcher.EnableRaisingEvents = true;
            FileSystemWatchers[FullPath] = watcher;
            ProcessChangeQueueWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            ProcessChangeQueueWorker.DoWork += ProcessChangeQueueWorker_DoWork;
            ProcessChangeQueueWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Loops until cancellation, handling at most one queued path per iteration and sleeping
        /// only when it has to wait.
        /// </summary>
        private void ProcessChangeQueueWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (!ProcessChangeQueueWorker.CancellationPending)
            {
                // Changes are held back while there is no first folder, the first analysis runs,
                // the current drive has no statistics or a sort is in progress; the loop polls
                // once a second.
                Folder firstFolder = FirstFolder;
                Statistics statistics;
                // TryGetValue is used because the current drive may not have statistics yet.
                if (firstFolder == null || !firstFolder.Analyzed || !DriveStatistics.TryGetValue(Statistics.CurrentDrive, out statistics) || statistics.SortInProgress)
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                string fileOrFolder;
                if (! ChangedFilesystemObjectsQueue.TryDequeue(out fileOrFolder))
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                ProcessChange(fileOrFolder);
            }
        }

        private void ProcessChange(string fileOrFolder)
             {
            // Both checks run. A path that no longer exists, such as a deleted file, matches
            // neither and is dropped.
            if (System.IO.Directory.Exists(fileOrFolder))
            {
                ProcessFolderChange(fileOrFolder);
            }
            if (System.IO.File.Exists(fileOrFolder))
            {
                ProcessFileChange(fileOrFolder);
            }
        }

        private void ProcessFileChange(string fileOrFolder)
        {
            // A changed file refreshes the folder that contains it.
            ProcessFolderChange(System.IO.Path.GetDirectoryName(fileOrFolder));
        }

        /// <summary>
        /// Walks down from this folder toward the changed folder. A match reloads that folder's
        /// listing and subfolders and raises a change notification.
        /// </summary>
        private void ProcessFolderChange(string fileOrFolder)
        {
            // Paths are compared after GetFullPath and without regard to case, so "c:\data"
            // matches "C:\Data".
            if (System.IO.Path.GetFullPath(fileOrFolder).Equals(System.IO.Path.GetFullPath(FullPath), System.StringComparison.InvariantCultureIgnoreCase))
            {
                // The listing must be reloaded first, because UpdateSubFolders builds from
                // FilesAndFolders. The rebuilt subfolders are new Folder objects.
                UpdateFilesAndFolders();
                UpdateSubFolders();
                Refresh();
                return;
            }

            foreach (Folder folder in SubFolders)
            {
                // Descends into every subfolder whose path is a prefix of the changed path.
                if (fileOrFolder.StartsWith(folder.FullPath, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    folder.ProcessFolderChange(fileOrFolder);
                }
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Runs on the watcher's thread and only enqueues; all processing happens on the
            // worker.
            ChangedFilesystemObjectsQueue.Enqueue(e.FullPath);
        }

        /// <summary>
        /// Entry point for the statistics pass. It handles the callbacks like CalculateFolderSize
        /// but sets up no watcher.
        /// </summary>
        public void CalculateFolderStatistic(MainWindow userWindow = null, UserNotify.UserNotifyDelegate userNotify = null, object userObject = null)
        {
            if (Statistics.IsStatisticFolder(FullPath)) return;
            //Set the call back function
            if (userNotify != null) UserNotify._userNotify = userNotify;
            if (userObject != null) UserNotify._userParam = userObject;
            if ((userWindow != null)) UserNotify._userWindow = userWindow;
            if (FirstFolder == null) FirstFolder = this;
            ThreadManager.StartThread(_folderStatisticThread_DoWork, null);
        }

        /// <summary>
        /// Size-pass thread for one folder. It sums the files, then starts its subfolders, and it
        /// finishes either here (no subfolders) or later in NotifyFinished.
        /// </summary>
        void _folderThread_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = App.CurrentCultureInfo;
            // Resetting the counts and the size keeps a rerun from adding onto earlier totals. The
            // size setter raises PropertyChanged and, for the root drive, CurrentSize.
            _fileCount = 0;
            _folderCount = 0;
            FolderSize = 0;

            // A folder that stops here never notifies its parent.
            if (Stop) return;
            // A linked directory counts as empty and reports at once, so links are not followed.
            if ((DirectoryInfo != null) && DirectoryInfo.Attributes.HasFlag(FileAttributes.ReparsePoint)) //Directory is a link
            {
                NotifyParentOrEndCalculation();
                return;
            }

            foreach (FileAndFolderInfo fileFolder in FilesAndFolders )
            {
                if (Stop) return;
                // Only plain files add to size and count; each += goes through the FolderSize
                // setter and raises its notification.
                if (!fileFolder.FsInfo.Attributes.HasFlag(FileAttributes.ReparsePoint) && !fileFolder.FsInfo.Attributes.HasFlag(FileAttributes.Directory)) //We do not follow links
                {
                    FolderSize += fileFolder.FsInfo.Length;
                    _fileCount++;
                }
            }
            // The countdown must be set before any child starts, since a child can finish and
            // decrement it immediately.
            _currentFolderCount = SubFolders.Count; //Initialize the countdown
            // A folder with no subfolders finishes at once.
            if (_currentFolderCount == 0)
            {
                Analyzed = true;
                NotifyParentOrEndCalculation();
                return;
            }
            foreach (Folder subFolder in SubFolders)
            {
                if (Stop) return;
                // This counts direct subfolders; deeper ones are added as children report.
                // Example: two subfolders holding three each give 2 + 3 + 3 = 8.
                System.Threading.Interlocked.Increment(ref _folderCount);
                if (subFolder != null)
                    subFolder.CalculateFolderSize();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public string FullPath
        {
            get
            {
                // Special nodes return their name as their path, and the root returns "Computer".
                if (Statistics.IsStatisticFolder(_folderName)) return _folderName;
                if (_folderName == "Top10") return _folderName;
                return (DirectoryInfo != null) ? DirectoryInfo.FullName : "Computer";
            }
            set
            {
                // The root's listing is built once; later null assignments keep it.
                if (value == null)
                {
                    if (_subFolders != null)
                        return;
                    _subFolders = new ObservableCollection<Folder>();
                    DriveInfo[] drives = DriveInfo.GetDrives();
                    foreach (DriveInfo d in drives)
                    {
                        if (d.IsReady)
                        {
                            Folder f = new Folder(d.Name, this, null);
                            // For drives, Relation is the used share of the disk. Example: 400
                            // used of 500 total gives 80.
                            f.Relation = (int) (((double)(d.TotalSize - d.TotalFreeSpace) / d.TotalSize) * 100.0);
                            _subFolders.Add(f);
                        }
                    }
                    _subFolders.Add(new Folder("Top10", this, null));
                }
                else if (Statistics.IsStatisticFolder(value))
                {
                    // An empty list makes statistic nodes leaves in the tree.
                    _subFolders = new ObservableCollection<Folder>();
                    _folderName = value;
                }
                else if (value == "Top10")
                {
                    // Null lets SubFolders build the statistic children the first time it is read.
                    _subFolders = null;
                    _folderName = value;
                }
                else
                    DirectoryInfo = new DirectoryInfo(value);
            }
        }
        public NativeFsInfo FsInfo { get; set; }
        public Folder Parent { get { return _parent; } }
        /// <summary>
        /// Set when this folder's size is final. The change worker waits for the first folder's
        /// flag.
        /// </summary>
        public bool Analyzed = false;
        public DirectoryInfo DirectoryInfo;
        ObservableCollection<Folder> _subFolders;
        ObservableCollection<FileAndFolderInfo> _filesAndFolders;
        long _folderSize = 0;
        Folder _parent;

        void UpdateFilesAndFolders()
        {
            // Filled apart and set once whole, so a reader on another thread never sees it half-filled.
            ObservableCollection<FileAndFolderInfo> filesAndFolders = new ObservableCollection<FileAndFolderInfo>();
            if (DirectoryInfo == null)
            {
                _filesAndFolders = filesAndFolders;
                return;
            }

            // Lists the directory through the native find API with the pattern "<dir>\*".
            IntPtr findHandle = Native.FindFirstFileEx(DirectoryInfo.FullName + "\\*", Native.FindexInfoLevels.FindExInfoStandard,
                out Native.Win32FindData findData, Native.FindexSearchOps.FindExSearchNameMatch, IntPtr.Zero, 0);

            if (findHandle == IntPtr.Zero)
            {
                _filesAndFolders = filesAndFolders;
                return;
            }
            do
            {
                // Skips the entries for the folder itself and its parent.
                if ((findData.cFileName == ".") || (findData.cFileName == ".."))
                    continue;
                string path = System.IO.Path.Combine(DirectoryInfo.FullName, findData.cFileName);
                // Full paths of 260 characters or more are left out of the listing.
                if (path.Length >= 260)
                    continue;
                NativeFsInfo nfs = new NativeFsInfo(findData, path);
                // Each directory entry gets a child Folder with this folder as its parent, sharing
                // the same native info.
                if (findData.dwFileAttributes.HasFlag(FileAttributes.Directory))
                    filesAndFolders.Add(new FileAndFolderInfo(nfs, new Folder(path, this, nfs), this, ""));
                else
                    filesAndFolders.Add(new FileAndFolderInfo(nfs, ""));
            } while (Native.FindNextFile(findHandle, out findData));

            Native.FindClose(findHandle);
            _filesAndFolders = filesAndFolders;
        }

        /// <summary>
        /// Statistic and "Top10" nodes get a zero-width bar; all other nodes get 20.
        /// </summary>
        public int ProgressWidth
        {
            get
            {
                if (FullPath.Equals("Top10")) return 0;
                if (FullPath.Equals("TopFilesBySize")) return 0;
                if (FullPath.Equals("TopFoldersBySize")) return 0;
                if (FullPath.Equals("FileExtensionSize")) return 0;
                if (FullPath.Equals("FileExtensionCount")) return 0;
                return 20;
            }
        }
        
        public Visibility ShowProgress
        {
            get
            {
                if (FullPath.Equals("Top10")) return Visibility.Hidden;
                if (FullPath.Equals("TopFilesBySize")) return Visibility.Hidden;
                if (FullPath.Equals("TopFoldersBySize")) return Visibility.Hidden;
                if (FullPath.Equals("FileExtensionSize")) return Visibility.Hidden;
                if (FullPath.Equals("FileExtensionCount")) return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        private long _fileCount = 0;
        private long _folderCount = 0;

        /// <summary>
        /// Reads and writes are locked, because children add to the size from other threads.
        /// </summary>
        public long FolderSize
        {
            get
            {
                lock (_folderSizeLock)
                {
                    return _folderSize;
                }
            }
            set
            {
                lock (_folderSizeLock)
                {
                    _folderSize = value;
                    // The event names "FilesAndFolders", not "FolderSize".
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("FilesAndFolders"));
                    if (this != FirstFolder) return; //We only deal with the root folder(drive)
                    if (DirectoryInfo == null) return;
                    // The name checks keep only drive roots. "C:\" passes both, while "C:\Data"
                    // fails the length test.
                    if (!DirectoryInfo.Name.Contains(":\\")) return; //must be a drive
                    if (DirectoryInfo.Name.Length > 3) return; //must be a drive root
                    DriveInfo di = new DriveInfo(DirectoryInfo.Name);
                    long usedSpace = di.TotalSize - di.TotalFreeSpace;
                    // Reports the drive's used space next to the size counted so far, for progress
                    // display.
                    UserNotify.InvokeUserNotify(UserNotify.Notify.CurrentSize, usedSpace, _folderSize);
                }
            }
        }

        public long FileCount
        {
            get { return _fileCount; }
        }
        public long FolderCount
        {
            get { return _folderCount; }
        }

        public void Refresh()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("FilesAndFolders"));
        }

        /// <summary>
        /// Number of subfolders that have not yet reported in the current size pass.
        /// </summary>
        private int _currentFolderCount = 0;
        void UpdateSubFolders()
        {
            // Filled apart and set once whole, so a reader on another thread never sees it half-filled.
            ObservableCollection<Folder> subFolders = new ObservableCollection<Folder>();
            // "Top10" gets one child per statistic, the same for every drive, then the two
            // file-extension nodes.
            if (_folderName == "Top10")
            {
                foreach (string statName in Statistics.StatisticTags.Keys)
                {
                    subFolders.Add(new Folder(statName, this, null));
                }
                subFolders.Add(new Folder("FileExtensionSize", this, null));
                subFolders.Add(new Folder("FileExtensionCount", this, null));
                _subFolders = subFolders;
                return;
            }
            //First we process all folders thats starts with nonalphanumeric characters (some of them are links)
            foreach (FileAndFolderInfo ff in FilesAndFolders)
            {
                // Names that start with a non-letter, non-digit character come first and the rest
                // follow, each group in listing order. Only directories with paths under 260
                // characters are included.
                if (ff.FsInfo.Attributes.HasFlag(FileAttributes.Directory) && (ff.FullName.Length < 260) && (!Char.IsLetterOrDigit(ff.Name[0])))
                    subFolders.Add(ff.FolderInfo);
            }
            //Then we process the normal folders
            foreach (FileAndFolderInfo ff in FilesAndFolders)
            {
                if (ff.FsInfo.Attributes.HasFlag(FileAttributes.Directory) && (ff.FullName.Length < 260) && (Char.IsLetterOrDigit(ff.Name[0])))
                    subFolders.Add(ff.FolderInfo);
            }
            _subFolders = subFolders;
        }

        /// <summary>
        /// A percentage between 0 and 100, raising change notification so the view can update its
        /// bar.
        /// </summary>
        public Int32 Relation
        {
            get
            {
                return _relation;
            }
            set
            {
                _relation = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Relation"));
            }
        }

        public ObservableCollection<FileAndFolderInfo> FilesAndFolders
        {
            get
            {
                // Statistic nodes rebuild their listing from the current drive's statistics on
                // every read; other nodes load once and cache.
                if (Statistics.IsStatisticFolder(_folderName)) return DriveStatistics[Statistics.CurrentDrive].ProcessDirectoryListing(_folderName);
                if (_filesAndFolders != null) return _filesAndFolders;
                UpdateFilesAndFolders();
                return _filesAndFolders;
            }
        }

        public ObservableCollection<Folder> SubFolders
        {
            get
            {
                // Built the first time it is read and afterwards only by UpdateSubFolders.
                if (_subFolders != null)
                    return _subFolders;
                UpdateSubFolders();
                return _subFolders;
            }
        }

        Int32 _relation=0;
        public ImageSource IconPath
        {
            get
            {
                // Directories get their shell icon, with a link overlay for reparse points.
                // Special nodes get resource icons, and the root gets none.
                if (DirectoryInfo != null)
                    return IconHelper.FindIconForFolder(DirectoryInfo.FullName, false, DirectoryInfo.Attributes.HasFlag(FileAttributes.ReparsePoint));
                if (_folderName == "Top10")
                    return IconHelper.FindIconForFolder("Top10", false, false);
                if (FullPath.Equals("TopFilesBySize")) return IconHelper.ToImageSource(Properties.Resources.mirozo_Folder_16);
                if (FullPath.Equals("TopFoldersBySize")) return IconHelper.ToImageSource(Properties.Resources.mirozo_Folder_16);
                if (FullPath.Equals("FileExtensionSize")) return IconHelper.ToImageSource(Properties.Resources.mirozo_Folder_16);
                if (FullPath.Equals("FileExtensionCount")) return IconHelper.ToImageSource(Properties.Resources.mirozo_Folder_16);
                return null;
            }
        }

    }
}
