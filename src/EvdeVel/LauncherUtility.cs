/*
 * Detects whether any attached screen is at least 3840 pixels wide once display scaling is taken
 * into account, and maps an HTTP status code to its standard description. The width check walks
 * every screen and scales each reported bounds width by a factor read from that screen's device
 * context. It keeps the largest result.
 */
using EvdeVel.Common;
using System;
using System.Web;
using System.Windows.Forms;

namespace EvdeVel
{
    public class LauncherUtility
    {
        public static bool IsUHDor4K()
        {
            int maxWidth = GetScreenMaxWidth();
            // 3840 is the UHD/4K horizontal pixel count, so one screen that wide or wider is
            // enough.
            if (maxWidth >= 3840)
            {
                return true;
            }

            return false;
        }
        private static int GetScreenMaxWidth()
        {
            int maxWidth = 0;
            foreach (Screen screen in Screen.AllScreens)
            {
                float scalingFactor = getScalingFactor(screen.DeviceName);
                // For example, bounds 2560 pixels wide with a factor of 1.5 give 3840, which
                // passes the check above.
                var realWidth = (int)(screen.Bounds.Width * scalingFactor);
                if (realWidth > maxWidth)
                {
                    maxWidth = realWidth;
                }
            }
            return maxWidth;
        }

        static float getScalingFactor(string deviceName)
        {
            try
            {
                IntPtr desktopDc = NativeMethods.CreateDC(deviceName, null, null, IntPtr.Zero);
                int logicalScreenHeight = NativeMethods.GetDeviceCaps(desktopDc, 10);  //VERTRES
                int physicalScreenHeight = NativeMethods.GetDeviceCaps(desktopDc, 117);
                NativeMethods.DeleteDC(desktopDc);
                // The ratio of the two device-context heights, for example 2160 / 1440 = 1.5.
                float scalingFactor = (float)physicalScreenHeight / logicalScreenHeight;

                return scalingFactor;
            }
            catch
            {
                // If any native call throws, the screen is treated as unscaled.
                return 1.0f;
            }
        }

        public static string GetHttpStatusCodeString(int code)
        {
            // Uses the System.Web table of standard reason phrases, for example 404 gives "Not
            // Found".
            return HttpWorkerRequest.GetStatusDescription(code);
        }
    }
}
