using System;
using System.ServiceModel;

namespace Jam.Wcf.Clients
{
    /// <summary>
    /// A class for helping to create and manage WCF service communication
    /// </summary>
    /// <typeparam name="TWcfContract"></typeparam>
#pragma warning disable RCS1090
    public class WcfClientChannel<TWcfContract> : IDisposable
#pragma warning restore RCS1090
    {
        #region Fields

        private readonly ICommunicationObject CommObject;

        private bool isDisposed;
        private bool isClosed;
        private bool isFaulted;

        private TWcfContract contractInstance;

        private EventHandler onChannelClosed;
        private EventHandler onChannelFaulted;

        #endregion

        #region Constructors

        /// <summary>
        /// Wraps a channel proxy; pContract must be a communication object (as ChannelFactory.CreateChannel
        /// returns), else an ArgumentException is thrown.
        /// </summary>
        public WcfClientChannel(TWcfContract pContract)
        {
            CommObject = pContract as ICommunicationObject;

            if (CommObject == null)
            {
                throw new ArgumentException(Jam.Properties.Resources.WcfClientChannel_InvalidClientChannelInstance, "pContract");
            }

            ContractInstance = pContract;

            CommObject.Faulted += CommObject_Faulted;
            CommObject.Closed += CommObject_Closed;
        }

        #endregion

        #region Properties

        /// <summary>
        /// True is the current channel client IsFaulted
        /// </summary>
        public bool IsFaulted
        {
            get { return isFaulted; }
        }

        /// <summary>
        /// True if the current channel client IsClosed
        /// </summary>
        public bool IsClosed
        {
            get { return isClosed; }
        }

        /// <summary>
        /// True if the current channel client is CommunicationState.Opened
        /// </summary>
#pragma warning disable RCS1153
        public bool IsOpen
#pragma warning restore RCS1153
        {
            get
            {
                // The local flags are checked before the channel state, so a recorded fault or
                // close reports not open whatever State says.
                return (!isFaulted && !isClosed) && (CommObject.State == CommunicationState.Opened);
            }
        }

        /// <summary>
        /// Gets/sets the WCF service contract assigned to this channel client
        /// </summary>
        public TWcfContract ContractInstance
        {
            get { return contractInstance; }
            private set { contractInstance = value; }
        }

        /// <summary>
        /// Gets/sets an EventHandler for notifying the caller the channel closed
        /// </summary>
        public EventHandler OnChannelClosed
        {
            get { return onChannelClosed; }
            set { onChannelClosed = value; }
        }

        /// <summary>
        /// Gets/sets an EventHandler for notifying the caller the channel faulted
        /// </summary>
        public EventHandler OnChannelFaulted
        {
            get { return onChannelFaulted; }
            set { onChannelFaulted = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Closes the connection to the WCF service
        /// </summary>
        public void Close()
        {
#pragma warning disable RCS1104

            // Unlike CloseOrAbort, this neither sets isClosed nor catches anything, so exceptions
            // from Close reach the caller.
            if (CommObject != null)
            {
#pragma warning disable RCS1002
                CommObject.Close();
#pragma warning restore RCS1002
            }

#pragma warning restore RCS1104
        }

        /// <summary>
        /// Aborts the connection to the WCF service
        /// </summary>
        public void Abort()
        {
#pragma warning disable RCS1104
            if (CommObject != null)
            {
                CommObject.Abort();
            }
#pragma warning restore RCS1104
        }

        /// <summary>
        /// Closes or Aborts the WCF Channel
        /// </summary>
        public void CloseOrAbort()
        {
#pragma warning disable RCS1104
            if ((CommObject != null) && !isClosed)
            {
                // The flag is set before closing, so a repeat call or Dispose will not retry. It
                // stays true even when Close fails and Abort is used instead.
                isClosed = true;

                try
                {
                    CommObject.Close();
                }
                catch (CommunicationException)
                {
                    // Closing a faulted channel throws CommunicationException. Abort tears the
                    // channel down without a graceful handshake, and the exception is not passed
                    // on.
                    CommObject.Abort();
                }
                catch (TimeoutException)
                {
                    // A close that exceeds its timeout is also swallowed after aborting.
                    CommObject.Abort();
                }
                catch (Exception)
                {
                    // Any other exception still aborts the channel to release it, then is rethrown
                    // to the caller.
                    CommObject.Abort();
                    throw;
                }
            }
#pragma warning restore RCS1104
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="pDisposeManaged"></param>
        protected virtual void Dispose(bool pDisposeManaged)
        {
            if (isDisposed == false)
            {
                if (pDisposeManaged == true)
                {
                    // This skips channels already marked closed, whether by CloseOrAbort or by the
                    // Closed event.
                    if (!isClosed)
                    {
                        CloseOrAbort();
                    }
                }
            }

            // This is set even when pDisposeManaged is false, so a later Dispose(true) will not
            // close the channel.
            isDisposed = true;
        }

        /// <summary>
        /// Dispose
        /// </summary>
#pragma warning disable RCS1046
#pragma warning disable RCS1207
        public void Dispose()
#pragma warning restore RCS1207
#pragma warning restore RCS1046
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Event from the CommObject
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommObject_Faulted(object sender, EventArgs e)
        {
            // Setting this makes IsOpen false before any handler runs.
            isFaulted = true;

            // The handler is copied to a local, so a concurrent set to null between the check and
            // the call cannot cause a NullReferenceException.
            var handler = OnChannelFaulted;

#pragma warning disable RCS1059

            if (handler != null)
            {
                handler(this, e);
            }

#pragma warning restore RCS1059
        }

        /// <summary>
        /// Event from the CommObject
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommObject_Closed(object sender, EventArgs e)
        {
            // Setting this makes later CloseOrAbort and Dispose calls skip closing.
            isClosed = true;

            var handler = OnChannelClosed;

#pragma warning disable RCS1059

            if (handler != null)
            {
                handler(this, e);
            }

#pragma warning restore RCS1059
        }

        #endregion
    }
}
