/*
 * Settings read by ControlledProcessBase; a ProcessMemoryLimitInMb or ProcessMaxLifeSpan of zero
 * disables that check.
 */
using System;
using System.Diagnostics;

namespace Jam.ProcessControlling.Processes
{
    public class ControlledProcessConfig
    {
        public Guid InternalProcessId { get; set; }

        public ProcessStartInfo ProcessStartInfo { get; set; }

        public int ProcessMemoryLimitInMb { get; set; }

        public TimeSpan ProcessMaxLifeSpan { get; set; }
    }
}
