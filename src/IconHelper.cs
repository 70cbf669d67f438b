/*
 * Converts shell icons and embedded bitmaps into WPF ImageSource values for the tree and list
 * views. File icons are cached by extension and folder icons by folder name, with separate caches
 * for small and large sizes. On a cache miss, IconReader calls SHGetFileInfo, clones the returned
 * icon and destroys the shell's handle. Drive roots and the "Top10" and "Groups" names get fixed
 * resource icons and bypass the cache. The caches are plain dictionaries with no locking.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using DiskStat.Properties;

namespace DiskStat
{

    public static class IconHelper
    {
        private static readonly Dictionary<String, ImageSource> SmallIconCache = new Dictionary<string, ImageSource>();
        private static readonly Dictionary<String, ImageSource> LargeIconCache = new Dictionary<string, ImageSource>();

        /// <summary>
        /// Keyed by extension, so "a.txt" and "b.txt" share one icon, and all names without an
        /// extension share the entry for "".
        /// </summary>
        public static ImageSource FindIconForFilename(string fileName, bool large)
        {
            string ext = Path.GetExtension(fileName);
            // Path.GetExtension returns null only for a null name.
            if (ext == null)
            {
                return null;
            }
            Dictionary<string, ImageSource> cache = large ? LargeIconCache : SmallIconCache;
            ImageSource imageSource;
            if (cache.TryGetValue(ext, out imageSource))
            {
                return imageSource;
            }
            // Because the flags tell the shell to use the given attributes, the icon depends on
            // the name alone, and the file need not exist.
            using (Icon icon = IconReader.GetFileIcon(fileName, large ? IconReader.IconSize.Large : IconReader.IconSize.Small, false))
            {
                imageSource = icon.ToImageSource();
            }
            cache.Add(ext, imageSource);
            return imageSource;
        }

        public static ImageSource FindIconForFolder(string folderName, bool large, bool link)
        {
            if (folderName == "Top10")
            {
                return Resources.mirozo_Top_16.ToImageSource();
            }
            if (folderName == "Groups")
            {
                return Resources.mirozo_Top_16.ToImageSource();
            }
            try
            {
                // A three-character name such as "C:\" is treated as a drive root. Fixed and
                // removable drives get resource icons, and other drives fall through to the shell.
                if (folderName.Length ==3 && (new DriveInfo(folderName)).DriveType == DriveType.Fixed)
                {
                    return Resources.mirozo_HD_16.ToImageSource();
                }
                if (folderName.Length == 3 && (new DriveInfo(folderName)).DriveType == DriveType.Removable)
                {
                    return Resources.mirozo_USB_16.ToImageSource();
                }
            } catch (Exception)
            {
            }

            Dictionary<string, ImageSource> cache = large ? LargeIconCache : SmallIconCache;
            ImageSource imageSource;
            // Folder icons are cached per full folder name, so each path is asked of the shell
            // once per size.
            if (cache.TryGetValue(folderName, out imageSource))
            {
                return imageSource;
            }
            using (Icon icon = IconReader.GetFolderIcon(folderName, large ? IconReader.IconSize.Large : IconReader.IconSize.Small, link))
            {
                imageSource = icon.ToImageSource();
            }
            cache.Add(folderName, imageSource);
            return imageSource;
        }

        /// <summary>
        /// The Icon keeps its handle and the image holds its own copy, so callers may dispose the
        /// Icon afterwards.
        /// </summary>
        private static ImageSource ToImageSource(this Icon icon)
        {
            // The handle remains owned by the Icon and is not destroyed here; the image source keeps
            // its own copy, so callers may dispose the Icon afterwards.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        public static ImageSource ToImageSource(this Bitmap bitmap)
        {
            // GetHicon creates a new handle owned by the caller, so it is destroyed once the image
            // is built.
            IntPtr hIcon = bitmap.GetHicon();
            ImageSource imageSource = Imaging.CreateBitmapSourceFromHIcon(hIcon, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            User32.DestroyIcon(hIcon);
            return imageSource;
        }
        #region Nested type: IconReader

        public static class IconReader
        {
            #region IconSize enum

            /// <summary>
            /// Large is 0 and Small is 1; only the branch on these values reaches the shell.
            /// </summary>
            public enum IconSize
            {
                Large = 0,
                Small = 1
            }

            #endregion

            public static System.Drawing.Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
            {
                Shell32.Shfileinfo shfi = new Shell32.Shfileinfo();
                // The flag bits are distinct, so adding them equals OR-ing them. The large-icon
                // flag is zero and adds nothing.
                uint flags = Shell32.ShgfiIcon + Shell32.ShgfiUsefileattributes;

                if (linkOverlay)
                {
                    flags += Shell32.ShgfiLinkoverlay;
                }

                if (IconSize.Small == size)
                {
                    flags += Shell32.ShgfiSmallicon;
                }
                else
                {
                    flags += Shell32.ShgfiLargeicon;
                }

                // The normal-file attribute together with the use-attributes flag makes the shell
                // treat the name as an ordinary file.
                Shell32.SHGetFileInfo(name, Shell32.FileAttributeNormal, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

                // Copy (clone) the returned icon to a new object, thus allowing us to free the hIcon by ourselves
                Icon icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
                User32.DestroyIcon(shfi.hIcon);		// Cleanup
                return icon;
            }
            /// <summary>
            /// Returns the shell's type description for the entry's extension, looked up by
            /// extension alone.
            /// </summary>
            public static string GetFileType(NativeFsInfo name)
            {
                Shell32.Shfileinfo shfi = new Shell32.Shfileinfo();
                uint flags = Shell32.ShgfiUsefileattributes + Shell32.ShgfiTypename;

                Shell32.SHGetFileInfo(name.Extension, Shell32.FileAttributeNormal, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
                return shfi.szTypeName;
            }

            public static Icon GetFolderIcon(string name, IconSize size, bool linkOverlay)
            {
                Shell32.Shfileinfo shfi = new Shell32.Shfileinfo();
                uint flags = Shell32.ShgfiIcon + Shell32.ShgfiUsefileattributes;

                if (linkOverlay)
                {
                    flags += Shell32.ShgfiLinkoverlay;
                }

                if (IconSize.Small == size)
                {
                    flags += Shell32.ShgfiSmallicon;
                }
                else
                {
                    flags += Shell32.ShgfiLargeicon;
                }
                // The directory attribute asks for the standard folder icon. A zero result means
                // the lookup failed, and the method returns null.
                var result = Shell32.SHGetFileInfo(name,  Shell32.FileAttributeDirectory, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
                if (result == System.IntPtr.Zero)
                {
                    return null;
                }
                // Copy (clone) the returned icon to a new object, thus allowing us to free the hIcon by ourselves
                Icon icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
                User32.DestroyIcon(shfi.hIcon);		// Cleanup

                return icon;
            }
        }

        /// <summary>
        ///     Wraps necessary Shell32.dll structures and functions required to retrieve Icon Handles using SHGetFileInfo.
        /// </summary>
        public static class Shell32
        {
            /// <summary>
            /// Sizes the display-name buffer in Shfileinfo.
            /// </summary>
            private const int MaxPath = 260;

            public const uint ShgfiIcon = 0x000000100;     // get icon
            public const uint ShgfiLinkoverlay = 0x000008000;     // put a link overlay on icon
            public const uint ShgfiLargeicon = 0x000000000;     // get large icon
            public const uint ShgfiSmallicon = 0x000000001;     // get small icon
            public const uint ShgfiUsefileattributes = 0x000000010;     // use passed dwFileAttribute
            public const uint ShgfiTypename = 0x000000400;
            public const uint FileAttributeDirectory = 0x00000010;
            public const uint FileAttributeNormal = 0x00000080;

            [DllImport("Shell32.dll")]
            public static extern IntPtr SHGetFileInfo(string pszPath,
                                                      uint dwFileAttributes,
                                                      ref Shfileinfo psfi,
                                                      uint cbFileInfo,
                                                      uint uFlags);

            /// <summary>
            /// Flags that AssocGetPerceivedType reports alongside the perceived type.
            /// </summary>
            [Flags]
            public enum PerceivedFlag
            {
                Undefined       = 0x00000000,
                Softcoded       = 0x00000001,
                Hardcoded       = 0x00000002,
                NativeSupport   = 0x00000004,
                GdiPlus         = 0x00000010,
                Wmsdk           = 0x00000020,
                ZipFolder       = 0x00000040
            }

            [Flags]
            public enum PerceivedType
            {
                Custom      = -3,
                Unspecified = -2,
                Folder      = -1,
                Unknown     = 0,
                Text        = 1,
                Image       = 2,
                Audio       = 3,
                Video       = 4,
                Compressed  = 5,
                Document    = 6,
                System      = 7,
                Application = 8,
                GameMedia   = 9,
                Contacts    = 10
            }

            /// <summary>
            /// With PreserveSig false, a failing HRESULT is raised as an exception instead of being
            /// returned.
            /// </summary>
            [DllImport("Shlwapi.dll", ExactSpelling = true, PreserveSig = false)]
            public static extern void AssocGetPerceivedType([MarshalAs(UnmanagedType.LPWStr)] string extension, out PerceivedType perceivedType, out PerceivedFlag perceivedFlags, IntPtr ptrType);
            #region Nested type: Shfileinfo

            /// <summary>
            ///     Struct used by SHGetFileInfo function
            /// </summary>
            public struct Shfileinfo
            {
                public const int Namesize = 80;
                /// <summary>
                /// Filled by the native call; the caller must destroy it.
                /// </summary>
                public readonly IntPtr hIcon;

                public int iIcon;

                public uint dwAttributes;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
                public string szDisplayName;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Namesize)]
                public string szTypeName;
            }

            #endregion
        }

        /// <summary>
        ///     Wraps necessary functions imported from User32.dll.
        /// </summary>
        private static class User32
        {
            /// <summary>
            /// Frees an icon handle; used after cloning shell icons and after converting bitmap
            /// handles.
            /// </summary>
            [DllImport("User32.dll")]
            public static extern int DestroyIcon(IntPtr hIcon);
        }

        #endregion
    }
}
