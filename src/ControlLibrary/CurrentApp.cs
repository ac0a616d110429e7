using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace ControlLibrary
{
    /// <summary>
    /// Keeps one copy of the program running.
    /// </summary>
    public class CurrentApp
    {
        private const int SW_RESTORE = 9;
        private Mutex _mutex;

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hwnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hwnd, int command);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hwnd);

        /// <summary>
        /// True for the first copy, which holds key until Close. Otherwise the running copy's
        /// window gets message as WM_COPYDATA and comes to the front (restored from the task bar
        /// when reStart), and false is returned.
        /// </summary>
        public bool CheckCurrent(string key, string message, bool reStart = false)
        {
            _mutex = new Mutex(true, key, out bool created);
            if (created)
                return true;
            _mutex.Dispose();
            _mutex = null;

            using (var me = Process.GetCurrentProcess())
            {
                foreach (var process in Process.GetProcessesByName(me.ProcessName))
                {
                    IntPtr hwnd = process.MainWindowHandle;
                    if (me.Id == process.Id || IntPtr.Zero == hwnd)
                        continue;
                    Win32API.SendString(hwnd, message);
                    if (reStart && IsIconic(hwnd))
                        ShowWindow(hwnd, SW_RESTORE);
                    SetForegroundWindow(hwnd);
                    break;
                }
            }
            return false;
        } // CheckCurrent

        /// <summary>
        /// Lets the next start be the first copy again.
        /// </summary>
        public void Close()
        {
            if (null == _mutex) return;
            _mutex.ReleaseMutex();
            _mutex.Dispose();
            _mutex = null;
        } // Close
    } // CurrentApp
}
