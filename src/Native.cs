/*
 * Declares the kernel32, user32 and gdi32 entry points and the structs they fill, laid out to
 * match the Win32 definitions field for field. Two kernel32 calls get managed wrappers that turn
 * Win32 failure conventions into plain values: FindFirstFileEx maps INVALID_HANDLE_VALUE to
 * IntPtr.Zero, and GetFileSizeOnDisk joins the two 32-bit halves of the size or returns -1.
 * Win32FindData is what NativeFsInfo reads its attributes, length and write time from. The
 * layered-window constants, BlendFunction and the DC calls serve PerPixelAlphaForm.SetBitmap,
 * which pairs every acquired handle with its release.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace DiskStat
{
    /// <summary>
    /// Win32 declarations of kernel32, user32 and gdi32. The registration check lives in the
    /// other part of this class.
    /// </summary>
    public static partial class Native
    {
        #region kernel32

        public enum FindexInfoLevels
        {
            /// <summary>
            /// Asks for the full find data, including the short alternate name.
            /// </summary>
            FindExInfoStandard = 0
        }

        public enum FindexSearchOps
        {
            /// <summary>
            /// Matches entries by the name pattern only, with no filter on type.
            /// </summary>
            FindExSearchNameMatch = 0
        }

        /// <summary>
        /// Filled by the native call, so field order, types and the Unicode charset must match
        /// WIN32_FIND_DATAW exactly, or every later field is read from the wrong offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct Win32FindData
        {
            public FileAttributes dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            /// <summary>
            /// The size comes as two 32-bit halves; NativeFsInfo joins them as (high &lt;&lt; 32) +
            /// low, so high 1 and low 5 give 4294967301.
            /// </summary>
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// Holds the entry's name only, never its path, which is why NativeFsInfo takes the
            /// full path separately.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// INVALID_HANDLE_VALUE, the failure value of FindFirstFileExW.
        /// </summary>
        static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindFirstFileExW")]
        static extern IntPtr FindFirstFileExW(string lpFileName, FindexInfoLevels fInfoLevelId, out Win32FindData lpFindFileData,
            FindexSearchOps fSearchOp, IntPtr lpSearchFilter, int dwAdditionalFlags);

        /// <summary>
        /// Returns IntPtr.Zero where Windows answers INVALID_HANDLE_VALUE.
        /// </summary>
        public static IntPtr FindFirstFileEx(string lpFileName, FindexInfoLevels fInfoLevelId, out Win32FindData lpFindFileData,
            FindexSearchOps fSearchOp, IntPtr lpSearchFilter, int dwAdditionalFlags)
        {
            IntPtr handle = FindFirstFileExW(lpFileName, fInfoLevelId, out lpFindFileData, fSearchOp, lpSearchFilter, dwAdditionalFlags);
            // Callers test for IntPtr.Zero instead; a nonzero handle stays open until FindClose.
            return handle == InvalidHandleValue ? IntPtr.Zero : handle;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindNextFileW")]
        public static extern bool FindNextFile(IntPtr hFindFile, out Win32FindData lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);

        /// <summary>
        /// Returns the low 32 bits and writes the high 32 bits to lpFileSizeHigh.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetCompressedFileSizeW")]
        static extern uint GetCompressedFileSize(string lpFileName, out uint lpFileSizeHigh);

        /// <summary>
        /// Size on disk as GetCompressedFileSize reports it, or -1 when that fails.
        /// </summary>
        public static long GetFileSizeOnDisk(string path)
        {
            uint high;
            uint low = GetCompressedFileSize(path, out high);
            // 0xFFFFFFFF can also be the real low half of a valid size, so only a nonzero last
            // error counts as failure; SetLastError on the import makes that error readable here.
            if (low == 0xFFFFFFFF && Marshal.GetLastWin32Error() != 0)
                return -1;
            // For example, high 2 and low 16 give 8589934592 + 16 = 8589934608 bytes.
            return ((long)high << 32) + low;
        }

        #endregion

        #region user32 and gdi32

        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Size
        {
            public int cx;
            public int cy;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Minmaxinfo
        {
            public Point ptReserved;
            public Point ptMaxSize;
            public Point ptMaxPosition;
            public Point ptMinTrackSize;
            public Point ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// A class, so it is passed by reference to GetMonitorInfo; cbSize must hold the struct's
        /// size before the call, which the initializer sets to 40 (one int, two four-int rects, one
        /// int).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class Monitorinfo
        {
            public int cbSize = Marshal.SizeOf(typeof(Monitorinfo));
            public Rect rcMonitor = new Rect();
            public Rect rcWork = new Rect();
            public int dwFlags = 0;
        }

        /// <summary>
        /// Pack = 1 keeps the four bytes contiguous as BLENDFUNCTION expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BlendFunction
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        /// <summary>
        /// PerPixelAlphaForm ORs this into its extended style; UpdateLayeredWindow acts only on
        /// windows that have it.
        /// </summary>
        public const int WsExLayered = 0x00080000;
        public const byte AcSrcOver = 0x00;
        /// <summary>
        /// Tells the blend to use the alpha channel of each pixel of the source bitmap.
        /// </summary>
        public const byte AcSrcAlpha = 0x01;
        /// <summary>
        /// Makes UpdateLayeredWindow apply the blend function rather than a colour key.
        /// </summary>
        public const int UlwAlpha = 0x00000002;

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, Monitorinfo lpmi);

        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        public static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc,
            ref Point pprSrc, int crKey, ref BlendFunction pblend, int dwFlags);

        /// <summary>
        /// Each DC obtained here must be handed back through ReleaseDC.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        /// <summary>
        /// Returns the object that was selected before, which has to be selected back before the
        /// selected bitmap is deleted.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hDc, IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        #endregion

        #region registration

        /// <summary>
        /// Each bool is marshalled as a four-byte Win32 BOOL by default.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Registrationdata
        {
            public bool bNoShowRegWizard;
            public bool pbCanContinue;
        }

        #endregion
    }
}
