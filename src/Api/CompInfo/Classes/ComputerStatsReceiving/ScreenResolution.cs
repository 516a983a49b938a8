/*
 * Reports the desktop size in pixels as text such as "1920 x 1080". It gets the width and height
 * from GDI device capabilities of the desktop window's device context, called through P/Invoke.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Snitch.Api.CompInfo.Classes.ComputerStatsReceiving
{
    public class ScreenResolution
    {

        /// <summary>
        /// Win32 imports. screenresolution uses DESKTOPHORZRES, DESKTOPVERTRES and the four
        /// functions.
        /// </summary>
        public class PlatformInvokeUSER32
        {
            //USER32
            public const int SM_CXSCREEN = 0;
            public const int SM_CYSCREEN = 1;
            public const int DESKTOPVERTRES = 117;
            public const int DESKTOPHORZRES = 118;
            public const int CURSOR_SHOWING = 0x00000001;
            [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
            public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
            [DllImport("User32.dll")]
            public static extern IntPtr GetDesktopWindow();
            [DllImport("User32.dll")]
            public static extern IntPtr GetDC(IntPtr ptr);
            [DllImport("User32.dll")]
            public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        }

        public static string JsonResult 
        {
            get 
            {
                return screenresolution();
            }
        }

        private static string screenresolution()
        {
            Size size = new Size(0, 0);

            try
            {
                IntPtr hdc = PlatformInvokeUSER32.GetDC(PlatformInvokeUSER32.GetDesktopWindow());
                // DESKTOPHORZRES and DESKTOPVERTRES give the physical pixel resolution, which
                // display scaling does not change.
                size.Width = PlatformInvokeUSER32.GetDeviceCaps(hdc, PlatformInvokeUSER32.DESKTOPHORZRES);
                size.Height = PlatformInvokeUSER32.GetDeviceCaps(hdc, PlatformInvokeUSER32.DESKTOPVERTRES);
                // A DC from GetDC must be released with the window it came from. GetDesktopWindow
                // returns that same handle again.
                PlatformInvokeUSER32.ReleaseDC(PlatformInvokeUSER32.GetDesktopWindow(), hdc);

            }
            catch { }

            // Size starts at 0 by 0, so if a call throws the text is "0 x 0".
            return String.Format("{0} x {1}", size.Width, size.Height);
        }
    }
}
