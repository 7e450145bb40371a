/*
 * Named queued command; IsDelayElapsed reports whether its delay has passed, and Execute runs it.
 */
namespace Jam.Synchronization.CommandQueue.Commands
{
    public interface IQueuedCommand
    {
        #region public members

        string CommandName { get; }
        bool IsDelayElapsed { get; }
        #endregion

        #region public methods
        void Execute();

        #endregion
    }
}
