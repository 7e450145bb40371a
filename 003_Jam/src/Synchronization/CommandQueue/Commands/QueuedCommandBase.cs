/*
 * Lets a queued command report whether its delay has passed since it was created. With no delay
 * given, the default of zero makes it ready at once.
 */
using Jam.ExtensionMethods;
using System;

namespace Jam.Synchronization.CommandQueue.Commands
{
    /// <summary>
    /// This class is the one all parametrized commands have to be derived.
    /// </summary>
    public abstract class QueuedCommandBase
    {
        public bool IsDelayElapsed
        {
            get
            {
                if ((this.SleepTimeSpan).IsNull())
                    return true;

                if (this.SleepTimeSpan == TimeSpan.Zero)
                    return true;

                // Strictly greater than: with a 5-second delay, the command is ready only once
                // more than 5 seconds have passed since it was created.
                return DateTime.Now.Subtract(InsertedTime) > this.SleepTimeSpan;
            }
        }
        
        /// <summary>
        /// Set when the object is built, before either constructor body runs.
        /// </summary>
        private readonly DateTime InsertedTime = DateTime.Now;
        private readonly TimeSpan SleepTimeSpan = TimeSpan.Zero;

        protected QueuedCommandBase()
        {
        }

        protected QueuedCommandBase(TimeSpan pDelayTimeSpan)
        {
            SleepTimeSpan = pDelayTimeSpan;
        }
    }
}
