/*
 * Pops up a window's system menu at a screen point and sends the command the user picks back to
 * that window. The chosen command is posted as WM_SYSCOMMAND, so the window handles it as if it
 * came from its own menu. Dismissing the menu does nothing.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace DiskStat {
    public static class SystemMenuManager {
        public static void ShowMenu(Window targetWindow, Point menuLocation) {
            if (targetWindow == null) {
                throw new ArgumentNullException("TargetWindow is null.");
            }

            Int32 location_x, location_y;
            try {
                // Convert.ToInt32 rounds each coordinate; values outside Int32 or NaN throw
                // OverflowException and put the menu at 0,0.
                location_x = Convert.ToInt32(menuLocation.X);
                location_y = Convert.ToInt32(menuLocation.Y);
            }
            catch (OverflowException) {
                location_x = location_y = 0;
            }

            uint WM_SYSCOMMAND = 0x0112;
            uint MenuFlags = 0x0;
            uint TPM_RETURNCMD = 0x0100;

            IntPtr hwndRenrilioMainWindow = new WindowInteropHelper(targetWindow).Handle;

            IntPtr systemMenu = Native.GetSystemMenu(hwndRenrilioMainWindow, false);

            // TPM_RETURNCMD makes the call return the picked command id instead of sending it, and
            // 0 when the menu is dismissed.
            Int32 menuCmd = Native.TrackPopupMenuEx(systemMenu, MenuFlags | TPM_RETURNCMD, location_x, location_y, hwndRenrilioMainWindow, IntPtr.Zero);

            if (menuCmd == 0)
                return;

            // Posted rather than sent, so the command runs after this method has returned.
            Native.PostMessage(hwndRenrilioMainWindow, WM_SYSCOMMAND, new IntPtr(menuCmd), IntPtr.Zero);
        }
    }
}
