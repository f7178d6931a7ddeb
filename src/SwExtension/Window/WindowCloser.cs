/*
 * Closes a window by title on a repeating timer. After StartListening, each interval it looks up a
 * top-level window whose title matches exactly and sends it WM_CLOSE, until StopListening disposes
 * the timer.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;

namespace WindowUtils
{
    public class WindowCloser
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        const uint WM_CLOSE = 0x0010;


        private static System.Timers.Timer timer;

        public static void StartListening(string windowTitle, double intervalMs)
        {
            timer = new System.Timers.Timer(intervalMs);
            // Elapsed runs on thread-pool threads, so a slow lookup can overlap the next tick.
            timer.Elapsed += (sender,e)=> CloseWindow(windowTitle);
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        private static void CloseWindow(string windowTitle)
        {
            // A null class name matches windows of any class.
            IntPtr hWnd = FindWindow(null, windowTitle);
            if (hWnd != IntPtr.Zero)
            {
                SendMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                System.Console.WriteLine("Closed window: " + windowTitle);
            }
        }

        public static void StopListening()
        {
            // Calling this again, or before StartListening, does nothing.
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }
    }
}
