// ReSharper disable IdentifierTypo

namespace Jam.ProcessControlling.Processes
{
    public enum ControlledProcessStates
    {
        /// <summary>
        /// Values are explicit and follow the lifecycle order: Created, Spawned, ShuttingDown.
        /// </summary>
        Created = 0,
        Spawned = 1,
        ShuttingDown = 2
    }
}
