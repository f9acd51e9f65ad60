using System;
using System.Runtime.InteropServices;

namespace PDFConverter.Helper
{
    public static class WindowHelper
    {
        /// <summary>
        ///  Sets the window state
        /// </summary>
        /// <param name="hWnd">Window handler</param>
        /// <param name="cmdShow">command</param>
        /// <returns>success</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        /// <summary>
        /// Set the window to the top layer
        /// </summary>
        /// <remarks>
        /// Set the foreground window handler to the window and activate the window
        /// </remarks>
        /// <param name="hWnd">Window handler</param>
        /// <returns>
        /// <para>True, if successful; otherwise, False.</para>
        /// </returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Get the window is minimized
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// A minimized window is restored before being brought forward, so it is visible when it
        /// gets the foreground. Otherwise it is only shown.
        /// </summary>
        public static void ActiveWindow(IntPtr handle)
        {
            int nCmdShow;

            if (IsIconic(handle))
            {
                nCmdShow = 9; //SW_RESTORE
            }
            else
            {
                nCmdShow = 5; //SW_SHOW
            }

            // The async call posts the show request without waiting for the window's thread. Both
            // return values are ignored.
            ShowWindowAsync(handle, nCmdShow);
            SetForegroundWindow(handle);
        }
    }
}
