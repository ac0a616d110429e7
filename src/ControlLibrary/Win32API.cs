using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary
{
    public static class Win32API
    {
        /// <summary>
        /// SetWindowPos flags.
        /// </summary>
        [Flags]
        public enum SWP : uint
        {
            NOSIZE = 0x0001,
            NOZORDER = 0x0004,
            NOACTIVATE = 0x0010,
        }

        public enum ShowCommands : int
        {
            SW_SHOW = 5,
        }

        private const int WM_COPYDATA = 0x004A;
        private const int WM_NCRBUTTONUP = 0x00A5;
        private const int HTCAPTION = 2;
        private const int SC_MOUSEMENU = 0xF090;
        private const int SC_KEYMENU = 0xF100;
        private const uint SPI_GETWORKAREA = 0x0030;
        private const uint MONITOR_DEFAULTTONULL = 0;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll")]
        public static extern bool SetProcessDpiAwarenessContext(IntPtr value);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        public static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        public static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int index, long value);

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint action, uint param, ref RECT rect, uint winIni);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromRect(ref RECT rect, uint flags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string verb, string file, string args, string dir, int show);

        /// <summary>
        /// The primary screen's work area (without the task bar) in pixels.
        /// </summary>
        public static Rect GetPrimaryScreen()
        {
            var rc = new RECT();
            SystemParametersInfo(SPI_GETWORKAREA, 0, ref rc, 0);
            return new Rect(rc.Left, rc.Top, rc.Right - rc.Left, rc.Bottom - rc.Top);
        } // GetPrimaryScreen

        /// <summary>
        /// Places the window where GetWindowPosition saw it: "left,top,width,height" in pixels.
        /// useDPI moves it by pixels; otherwise the pixels are scaled to WPF units. size also
        /// applies the saved width and height. Returns false for an empty or broken string, or a
        /// place that no monitor shows any more.
        /// </summary>
        public static bool SetWindowPosition(string pos, Window window, bool useDPI = false, bool size = false)
        {
            string[] v = (pos ?? string.Empty).Split(',');
            if (4 != v.Length
                || !int.TryParse(v[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int x)
                || !int.TryParse(v[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int y)
                || !int.TryParse(v[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int w)
                || !int.TryParse(v[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int h))
                return false;

            var rc = new RECT { Left = x, Top = y, Right = x + w, Bottom = y + h };
            if (IntPtr.Zero == MonitorFromRect(ref rc, MONITOR_DEFAULTTONULL))
                return false;

            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            if (useDPI)
            {
                SWP flags = SWP.NOZORDER | SWP.NOACTIVATE | (size ? 0 : SWP.NOSIZE);
                SetWindowPos(hwnd, IntPtr.Zero, x, y, w, h, (uint)flags);
            }
            else
            {
                float scale = DpiHelper.GetDisplayScaleFactor(hwnd);
                window.Left = x / scale;
                window.Top = y / scale;
                if (size)
                {
                    window.Width = w / scale;
                    window.Height = h / scale;
                }
            }
            return true;
        } // SetWindowPosition

        /// <summary>
        /// The window's rectangle in the form SetWindowPosition reads. A minimized window gives
        /// empty instead, so its place off the screen is not kept.
        /// </summary>
        public static string GetWindowPosition(Window window, string empty = "")
        {
            if (WindowState.Minimized == window.WindowState
                || !GetWindowRect(new WindowInteropHelper(window).Handle, out RECT rc))
                return empty;
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}",
                rc.Left, rc.Top, rc.Right - rc.Left, rc.Bottom - rc.Top);
        } // GetWindowPosition

        /// <summary>
        /// For a window hook: where Windows would open the system menu (Alt+Space, a click on the
        /// window icon, a right click on the caption), show is called instead and the message is
        /// marked handled.
        /// </summary>
        public static void SystemMenu(Action show, int msg, IntPtr wParam, ref bool handled)
        {
            switch (msg)
            {
                case Consts.WM_SYSCOMMAND:
                    int command = (int)wParam & 0xFFF0;
                    if (SC_KEYMENU != command && SC_MOUSEMENU != command) return;
                    break;
                case WM_NCRBUTTONUP:
                    if (HTCAPTION != (int)wParam) return;
                    break;
                default:
                    return;
            }
            show();
            handled = true;
        } // SystemMenu

        /// <summary>
        /// The text of a WM_COPYDATA, as SendString writes it.
        /// </summary>
        public static string ReceiveString(IntPtr lParam)
        {
            var cds = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
            if (IntPtr.Zero == cds.lpData) return string.Empty;
            return Marshal.PtrToStringUni(cds.lpData, cds.cbData / 2).TrimEnd('\0');
        } // ReceiveString

        /// <summary>
        /// Sends text to another program's window as WM_COPYDATA (UTF-16 with its terminator).
        /// </summary>
        internal static void SendString(IntPtr hwnd, string text)
        {
            var cds = new COPYDATASTRUCT
            {
                cbData = (text.Length + 1) * 2,
                lpData = Marshal.StringToHGlobalUni(text)
            };
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf<COPYDATASTRUCT>());
            try
            {
                Marshal.StructureToPtr(cds, lParam, false);
                SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, lParam);
            }
            finally
            {
                Marshal.FreeHGlobal(lParam);
                Marshal.FreeHGlobal(cds.lpData);
            }
        } // SendString

        /// <summary>
        /// Shell execute (open a URL, a document, a program). True when the shell took it.
        /// </summary>
        public static bool Execute(Window window, string verb, string file, string args, string dir, ShowCommands show)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            return 32 < (long)ShellExecute(hwnd, verb, file, args, dir, (int)show);
        } // Execute
    } // Win32API
}
