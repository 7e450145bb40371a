// ReSharper disable IdentifierTypo

namespace Jam.ProcessControlling.Processes
{
    public enum ControlledProcessStates
    {
        /// <summary>
        /// Values are explicit and follow the lifecycle order: Created, Spawned, ShuttingDown, Stopped.
        /// </summary>
        Created = 0,
        Spawned = 1,
        Started = Spawned,
        ShuttingDown = 2,
        Stopped = 3
    }
}
