/*
 * Plain settings for a multi-process controller: memory and lifespan recycle limits, an auto-spawn
 * failure threshold defaulting to 5, and a 20-second wait timeout.
 */
using System;

namespace Jam.ProcessControlling.Controllers
{
    
    public class MultiProcessControllerConfiguration
    {
        public int ProcessRecycleMemoryLimitInMb { get; set; }
        public TimeSpan ProcessRecycleMaxLifeSpan { get; set; } = TimeSpan.Zero;
        public bool KeepAtLeastOneProcessRunning { get; set; }
        public int ProcessAutoSpawnFailureThreshold { get; set; } = 5;
        public TimeSpan WaitTimeout { get; set; } = TimeSpan.FromSeconds(20);
    }
}
