/*
 * Wraps a synchronous Action and a name as an IQueuedCommand, with an optional delay passed to
 * QueuedCommandBase. Execute runs the action on whichever thread calls it.
 */
using System;
using Jam.Properties;

namespace Jam.Synchronization.CommandQueue.Commands
{
    public class QueuedCommandAction : QueuedCommandBase, IQueuedCommand
    {
        #region Private Declarations

        private readonly string _commandName;

        private readonly Action _commandHandlingAction;

        #endregion // Private Declarations

        #region Public Declarations

        public string CommandName => _commandName;

        #endregion // Public Declarations

        #region Constructors

        /// <summary>
        /// Without a delay, the base class's parameterless constructor runs implicitly. Neither
        /// argument is checked here, so a null action is only caught when Execute runs.
        /// </summary>
        public QueuedCommandAction(Action pCommandHandlingAction, string pCommandName)
        {
            _commandName = pCommandName;
            _commandHandlingAction = pCommandHandlingAction;
        }

        public QueuedCommandAction(Action pCommandHandlingAction, string pCommandName, TimeSpan pDelayTimeSpan)
            : base(pDelayTimeSpan)
        {
            _commandName = pCommandName;
            _commandHandlingAction = pCommandHandlingAction;
        }

        #endregion // Constructors

        #region Public Methods

        public virtual void Execute()
        {
            // Throws a descriptive InvalidOperationException instead of letting Invoke fail with a
            // NullReferenceException.
            if (_commandHandlingAction == null)
            {
                throw new InvalidOperationException(Resources.QueuedCommandAction_ActionWasNotSetError);
            }

            // Any exception from the action passes straight to the caller of Execute.
            _commandHandlingAction.Invoke();
        }

        #endregion // Public Methods
    }
}
