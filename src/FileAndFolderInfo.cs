using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace DiskStat
{
	public class FileAndFolderInfo : INotifyPropertyChanged
	{
		public NativeFsInfo FsInfo;
		public Folder ParentFolderInfo;
		public Folder FolderInfo { get; set; }
		public string Parent;
		bool _ignored;

		public enum DateType
		{
			All=0,
			LastDay = 1,
			LastWeek = 2,
			LastMonth = 3,
			LastYear = 4,
			Older=5
		}

		public DateType FileOrFolderDateType
		{
			get
			{
				// Checks run from the newest bracket down, so the first match wins. Months count
				// as 30 days and years as 365. All is never returned here.
				if (ModifiedDate >= DateTime.Now - new TimeSpan(1,0,0,0))
					return DateType.LastDay;
				if (ModifiedDate >= DateTime.Now - new TimeSpan(7,0,0,0))
					return DateType.LastWeek;
				if (ModifiedDate >= DateTime.Now - new TimeSpan(30, 0, 0, 0))
					return DateType.LastMonth;
				if (ModifiedDate >= DateTime.Now - new TimeSpan(365, 0, 0, 0))
					return DateType.LastYear;
				return DateType.Older;
			}
		}


		public bool Ignored {
			get { return _ignored; }
			set {
				_ignored = value;
				// Color is derived from Ignored, so bindings to Color are told to refresh here.
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Color"));
			}
		}

		public long FileCount
		{
			get
			{
				// -1 means no folder was given or it is not yet analyzed. The text properties show
				// it as N/A.
				if (FolderInfo == null)
					return -1;
				if (!FolderInfo.Analyzed)
					return -1;
				return FolderInfo.FileCount;
			}
		}

		public string FileCountText
		{
			get
			{
				if (!FileOrFolderAttributes.HasFlag(FileAttributes.Directory))
					return "";
				if (FileCount == -1)
					return "N/A";
				return FileCount.ToString();
			}
		}

		public long FolderCount
		{
			get
			{
				if (FolderInfo == null)
					return -1;
				if (!FolderInfo.Analyzed)
					return -1;
				return FolderInfo.FolderCount;
			}
		}

		
		public string FolderCountText
		{
			get
			{
				if (!FileOrFolderAttributes.HasFlag(FileAttributes.Directory))
					return "";
				if (FolderCount == -1)
					return "N/A";
				return FolderCount.ToString();
			}
		}

		public FileAttributes FileOrFolderAttributes {
			get {
				if (FsInfo != null)
					return FsInfo.Attributes;
				// Offline stands in when FsInfo is null, so the Directory flag is absent and the
				// count texts stay empty.
				return FileAttributes.Offline;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public int Level {
			get {
				// Directories are 0, files 1, and rows without FsInfo 2.
				if (FsInfo == null)
					return 2;
				if (FsInfo.Attributes.HasFlag(FileAttributes.Directory))
					return 0;

				return 1;
			}
		}

		public string Directory {
			get {
				if (FsInfo != null)
					if (Parent.StartsWith("Top"))
						return Path.GetDirectoryName(FsInfo.FullName);
				return "";
			}
		}


		public FileAndFolderInfo(NativeFsInfo fi, string parent="")
		{
			FsInfo = fi;
			Parent = parent;

		}

		public FileAndFolderInfo(NativeFsInfo di, Folder thisFolder, Folder parentFolderInfo, string parent="")
		{
			FsInfo = di;
			Parent = parent;
			ParentFolderInfo = parentFolderInfo;
			FolderInfo = thisFolder;
		}

		/// <summary>
		/// Brush color based on ignored status
		/// </summary>
		public Brush Color { 
			get {
				return new SolidColorBrush(Ignored ? Colors.Gray : Colors.Black);
			}


		}	// end Color

		/// <summary>
		/// Name of file or folder
		/// </summary>
		public string Name {
			get {
				if (FsInfo == null)
					return "";
				return FsInfo.Name;
			}
		}	// end property Name



		/// <summary>
		/// Full name of selected file or folder
		/// </summary>
		public string FullName {
			get {
				if (FsInfo == null)
					return "";

				return FsInfo.FullName;
			}
		}	// end property FullName


		/// <summary>
		/// Return the Icon to be used.
		/// </summary>
		public ImageSource IconPath {
			get {
				return FsInfo.Attributes.HasFlag(FileAttributes.Directory)
					? IconHelper.FindIconForFolder(FsInfo.FullName, false, FsInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
					: IconHelper.FindIconForFilename(FsInfo.FullName, false);
			}
		}	// end IconPath

		/// <summary>
		/// Type is the file requester type, files and folders can have identical types.
		/// </summary>
		public string Type {
			get {
				if (FsInfo.Attributes.HasFlag(FileAttributes.Directory))
					return "Folder";

				return IconHelper.IconReader.GetFileType(FsInfo);
			}
		}	// end property Type


		static readonly Dictionary<string, string> ExtensionMimeTypeCache = new Dictionary<string, string>();

		public string MimeType {
			get {
				if (FsInfo.Attributes.HasFlag(FileAttributes.Directory))
					return "Folder";
				// The cache is keyed by extension and shared by every row. Unregistered extensions
				// return the extension itself and are never cached.
				if (ExtensionMimeTypeCache.ContainsKey(FsInfo.Extension))
					return ExtensionMimeTypeCache[FsInfo.Extension];
				if (!App.RegisteredFileTypes.Contains(FsInfo.Extension))
					return FsInfo.Extension;

				IconHelper.Shell32.PerceivedType type;
				// If the shell lookup throws, the file type text is cached and returned for that
				// extension instead.
				try {
					IconHelper.Shell32.PerceivedFlag flag;
					IconHelper.Shell32.AssocGetPerceivedType(FsInfo.Extension, out type, out flag, IntPtr.Zero);
				} catch (Exception) {
					ExtensionMimeTypeCache.Add(FsInfo.Extension,Type);
					return Type;
				}
				ExtensionMimeTypeCache.Add(FsInfo.Extension, $"{type}");
				return $"{type}";
			}
		}	// end MimeType




		long  _internalLength = -1;
	
		
		/// <summary>
		/// File or folder length.
		/// Folder sizes come from the drive statistics; file sizes are the size on disk.
		/// </summary>
		public long Length {
			// IconPath, Type, MimeType and Length read FsInfo without a null check, so it must be
			// set.
			get {
				// File-type rows carry their total in FsInfo.Length.
				if (Parent == "FileExtensionCount" || Parent == "FileExtensionSize")
					return FsInfo.Length;
				var fullName = FsInfo.FullName;
				if (FsInfo.Attributes.HasFlag(FileAttributes.Directory)) {
					// The first three characters are the drive root, such as "C:\", which keys
					// Folder.DriveStatistics. A folder not yet recorded there reports -1.
					var driveName = fullName.Substring(0, 3);

					if (Folder.DriveStatistics.ContainsKey(driveName) && Folder.DriveStatistics[driveName].FolderSizes.ContainsKey(FsInfo.FullName))
						return Folder.DriveStatistics[driveName].FolderSizes[FsInfo.FullName];
					return -1;
				}

				// -1 marks a file size not yet fetched, so the size on disk is read once and
				// reused.
				if (_internalLength == -1)
					_internalLength = Native.GetFileSizeOnDisk(FsInfo.FullName);
				return _internalLength;

			}
		}	// end Length


		/// <summary>
		/// Length as text string: Bytes, Kilobytes, Megabytes, Gigabytes, Terabytes
		/// </summary>
		public string LengthText {
			get {
				if (Length == -1)
					return "N/A";


				// FileExtensionCount returns the totalsize under the length
				// we're just going to insert the totalsize for now.

				if (Parent == "FileExtensionCount") {
					// FileExtensionCount rows show the raw total with no unit.
					return Length.ToString();
				}


				string[] sizes = {"B", "KB", "MB", "GB", "TB"};
				double len = Length;
				int order = 0;
				// Dividing by 1024 per step picks the unit. 1536 gives 1.5 KB. The loop stops at
				// TB, so larger sizes stay in TB, such as 2048 TB.
				while (len >= 1024 && order < sizes.Length - 1) {
					order++;
					len = len/1024;
				}

				string result = String.Format("{0:0.##} {1}", len, sizes[order]);
				return result;
			}
		}	// end LengthText

		/// <summary>
		/// This returns the last write time
		/// </summary>
		public string ModifiedDateText {
			get {
				var modify = ModifiedDate;
				// Years before 1900 include the default DateTime used when FsInfo is null. They
				// show as blank.
				if (modify.Year < 1900)
					return "";
				return ModifiedDate.ToString(CultureInfo.CurrentCulture);
			}
		}	// end property ModifiedDateText

		public DateTime ModifiedDate {
			get {
				if (FsInfo == null)
					return new DateTime();
				return FsInfo.LastWriteTime;
			}
		}	// end property ModifiedDate
	}	// end class
}	// end namespace
