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
        /// Passes TimeSpan.Zero, so a command built this way has no start delay.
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
        /// Because this method is async void, the caller gets no task to await. Control returns to
        /// the caller when the delegate's task first yields. Any exception raised after that point
        /// is not thrown to the caller.
        /// </summary>
        public virtual async void Execute()
        {
            if (_commandHandlingActionAsyncDelegate == null)
            {
                throw new InvalidOperationException(Resources.QueuedCommandAction_ActionWasNotSetError);
            }

            await _commandHandlingActionAsyncDelegate();
        }

        #endregion // Public Methods
    }
}
