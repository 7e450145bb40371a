/*
 * Wraps a task-returning delegate and a name as an IQueuedCommand, so asynchronous work fits the
 * same queue as synchronous commands. Execute starts the delegate and blocks until its task
 * finishes. An optional delay is passed to QueuedCommandBase.
 */
using System;
using System.Threading.Tasks;
using Jam.Properties;

namespace Jam.Synchronization.CommandQueue.Commands
{
    public class QueuedCommandAsync : QueuedCommandBase, IQueuedCommand
    {
        #region Private Declarations

        private readonly string _commandName;

        private readonly Func<Task> _commandHandlingActionAsyncDelegate;

        #endregion // Private Declarations

        #region Public Declarations

        public string CommandName => _commandName;

        #endregion // Public Declarations

        #region Constructors

        /// <summary>
        /// Chains to the full constructor with TimeSpan.Zero. QueuedCommandAction's short
        /// constructor instead uses the base default.
        /// </summary>
        public QueuedCommandAsync(Func<Task> pAsyncDelegate, string pCommandName)
            : this(pAsyncDelegate, pCommandName, TimeSpan.Zero)
        {
        }

        public QueuedCommandAsync(Func<Task> pAsyncDelegate, string pCommandName, TimeSpan pDelayTimeSpan)
            : base(pDelayTimeSpan)
        {
            _commandName = pCommandName;
            _commandHandlingActionAsyncDelegate = pAsyncDelegate;
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Runs the delegate and waits for its task to complete, so any exception it raises
        /// is thrown to the caller.
        /// </summary>
        public virtual void Execute()
        {
            // Uses the same resource message as QueuedCommandAction.
            if (_commandHandlingActionAsyncDelegate == null)
            {
                throw new InvalidOperationException(Resources.QueuedCommandAction_ActionWasNotSetError);
            }

            // GetAwaiter().GetResult() blocks the calling thread. A faulted task rethrows its
            // original exception rather than an AggregateException.
            _commandHandlingActionAsyncDelegate().GetAwaiter().GetResult();
        }

        #endregion // Public Methods
    }
}
