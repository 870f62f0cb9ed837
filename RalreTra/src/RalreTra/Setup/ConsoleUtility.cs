/*
 * Shows or hides this process's console window through Win32 calls, and creates a console when the
 * process has none. The setup program calls one of the two before each command it runs.
 */
using System;
using System.Runtime.InteropServices;

namespace RalreTra.Setup
{
    class ConsoleUtility
    {
        [DllImport("kernel32.dll",
             EntryPoint = "AllocConsole",
             SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll", EntryPoint = "GetConsoleWindow")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        public static void ShowConsoleWindow()
        {
            // GetConsoleWindow returns zero when no console is attached, so a new one is allocated
            // rather than shown.
            IntPtr ptr = GetConsoleWindow();
            if (ptr == IntPtr.Zero)
            {
                AllocConsole();
            }
            else
            {
                ShowWindow(ptr, SW_SHOW);
            }
        }

        public static void HideConsoleWindow()
        {
            IntPtr ptr = GetConsoleWindow();
            ShowWindow(ptr, SW_HIDE);
        }
    }
}
