using System;
using System.Runtime.InteropServices;

namespace Messenger.Commons
{
    public static class NativeMethods
    {
        /// <summary>
        /// LASTINPUTINFO. cbSize is filled in on creation, as GetLastInputInfo requires.
        /// dwTime is the Environment.TickCount value of the last keyboard or mouse input.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class LastInputInfo
        {
            public uint cbSize = (uint)Marshal.SizeOf(typeof(LastInputInfo));
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetLastInputInfo([In, Out] LastInputInfo plii);

        /// <summary>
        /// Flashes the window's caption and taskbar button once (invert true) or restores it.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FlashWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool bInvert);
    }
}
