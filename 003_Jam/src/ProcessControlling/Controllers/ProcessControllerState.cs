/*
 * A controller's pending request: none (0), start (1) or stop (2).
 */
namespace Jam.ProcessControlling.Controllers
{
    public enum ProcessControllerState
    {
        None = 0,

        StartRequested = 1,
        StopRequested = 2
    }
}
