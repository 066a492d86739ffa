using System;
using System.Threading;
using System.Windows.Forms;
using TormeNix.ncPod;
using Xunit;

namespace TormeNix.ncPod.Tests
{
    /// <summary>
    /// Connects the library to the stand-in device the way a host program does, and waits on the
    /// status timer with the message loop running.
    /// </summary>
    static class Device
    {
        public static void Connect()
        {
            if (ncPod.IsConnected) ncPod.Disconnect();
            ncPod.ResetHostState();
            ncPod.ClearLastException();
            ncPod.MachineDefinition = new MachineDefinition();
            ncPod.IsSdEnabled = true;
            ncPod.Connect();
            // The timer belongs to the thread that starts it, and the tests may run on any thread.
            ncPod.StatusTimerEnabled = false;
            ncPod.StatusTimerEnabled = true;
        }

        public static void WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void Wait(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            WaitUntil(() => DateTime.Now >= end);
        }

        public static void WaitUntilIdle()
        {
            WaitUntil(() => ncPod.Status.IsIdle);
        }

        public static int[] Positions
        {
            get { return ncPod.Status.positionsInSteps; }
        }

        /// <summary>
        /// The newest log line that contains the text, or null.
        /// </summary>
        public static string LogLine(string text)
        {
            LogEntry[] entries = ncPod.Log.copyFrom(0);
            for (int i = entries.Length - 1; i >= 0; i--)
            {
                if (entries[i].ToString().Contains(text)) return entries[i].ToString();
            }
            return null;
        }
    }
}
