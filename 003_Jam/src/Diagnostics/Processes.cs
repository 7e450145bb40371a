using System;
using System.Diagnostics;

namespace Jam.Diagnostics
{
    /// <summary>
    /// Finds, waits for and ends processes by name (the file name without extension, as
    /// Process.ProcessName gives it).
    /// </summary>
    public static class Processes
    {
        /// <summary>
        /// True when at least one process of that name runs.
        /// </summary>
        public static bool Exists(string pProcessName)
        {
            // Each Process holds a handle, so all are disposed before returning. The array's
            // Length is still readable after disposal.
            Process[] lProcesses = Process.GetProcessesByName(pProcessName);
            foreach (Process lProcess in lProcesses)
            {
                lProcess.Dispose();
            }

            return lProcesses.Length > 0;
        }

        /// <summary>
        /// Waits up to pMilliseconds for every process of that name to end. True when none is
        /// left.
        /// </summary>
        public static bool WaitForExit(string pProcessName, int pMilliseconds)
        {
            Stopwatch lWatch = Stopwatch.StartNew();
            // The process list is taken once. Processes that start during the wait are not waited
            // for.
            foreach (Process lProcess in Process.GetProcessesByName(pProcessName))
            {
                using (lProcess)
                {
                    // All waits share one budget that never goes below 0. E.g. with 5000 ms and
                    // 3200 already spent, the next process gets 1800 ms.
                    int lLeft = (int)Math.Max(0, pMilliseconds - lWatch.ElapsedMilliseconds);
                    if (!lProcess.WaitForExit(lLeft))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Ends every process of that name.
        /// </summary>
        public static void Kill(string pProcessName)
        {
            foreach (Process lProcess in Process.GetProcessesByName(pProcessName))
            {
                using (lProcess)
                {
                    try
                    {
                        lProcess.Kill();
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // the process belongs to another user or session and cannot be accessed. skip it.
                    }
                }
            }
        }
    }
}
