using System;

namespace WebEcs
{
    public class OsControl
    {
        //************************//
        // Public Class Variables //
        //************************//

        // Windows messages
        public int WM_SETTEXT = 0x000C;
        public int WM_COMMAND = 0x0111;
        public int WM_LBUTTONDOWN = 0x0201;
        public int WM_LBUTTONUP = 0x0202;

        // Button notification and show window codes
        public int BN_CLICKED = 0;
        public int SW_RESTORE = 9;

        // Control ids of the Internet Explorer dialog buttons
        public int FILE_DOWNLOAD_SAVE_BUTTON = 0x114B;
        public int SAVE_AS_SAVE_BUTTON = 1;
        public int BUTTON_CLOSE = 2;

        // Windows XP and 2000 (Windows NT 5.x)
        public bool bOsIsXp = Environment.OSVersion.Platform == PlatformID.Win32NT &&
                              Environment.OSVersion.Version.Major == 5;
    }
}
