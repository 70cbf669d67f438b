using System.Windows.Threading;

namespace DiskStat
{
    /// <summary>
    /// The bridge from the worker threads to the window: Folder sets the callback, its parameter
    /// and the window, and every notice goes through InvokeUserNotify.
    /// </summary>
    public static class UserNotify
    {
        public enum Notify
        {
            CurrentSize,
            SetFiles,
            SetFolders,
            Sorting,
            SortProgressText,
            Complete,
            Exception
        }

        public delegate void UserNotifyDelegate(Notify notify, long p1, long p2, string p3, object param);

        public static UserNotifyDelegate _userNotify;
        public static object _userParam;
        public static DispatcherObject _userWindow;

        /// <summary>
        /// Runs the callback on the window's dispatcher when a window is set, without waiting when
        /// noWait is true; directly when none is; not at all without a callback.
        /// </summary>
        public static void InvokeUserNotify(Notify notify, long p1, long p2, string p3 = "", bool noWait = false)
        {
            UserNotifyDelegate userNotify = _userNotify;
            if (userNotify == null)
                return;
            if (_userWindow == null)
                userNotify(notify, p1, p2, p3, _userParam);
            else if (noWait)
                _userWindow.Dispatcher.BeginInvoke(userNotify, notify, p1, p2, p3, _userParam);
            else
                _userWindow.Dispatcher.Invoke(userNotify, notify, p1, p2, p3, _userParam);
        }

        public static void NotifyException(string text)
        {
            App.AddToLog(text);
            InvokeUserNotify(Notify.Exception, 0, 0, text);
        }
    }
}
