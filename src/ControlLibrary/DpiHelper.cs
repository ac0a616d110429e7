using System;
using System.Runtime.InteropServices;

namespace ControlLibrary
{
    public static class DpiHelper
    {
        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        /// <summary>
        /// The window's dots per inch against the 96 of 100%, so 144 dpi gives 1.5. A window
        /// without a valid handle counts as 1.0.
        /// </summary>
        public static float GetDisplayScaleFactor(IntPtr hwnd)
        {
            uint dpi = GetDpiForWindow(hwnd);
            return 0 == dpi ? 1.0f : dpi / 96.0f;
        } // GetDisplayScaleFactor
    } // DpiHelper
}
