namespace ALNOFEN.Silverlight.Thmx2Theme.Controls
{
    using System;
    using System.Threading;

    /// <summary>
    /// Provides an asynchronous result for an asynchronous ThmxRequest.
    /// </summary>
    internal class ThmxAsyncResult : IAsyncResult
    {
        /// <summary>
        /// Holds the asynchronous state.
        /// </summary>
        private object _asyncState;

        /// <summary>
        /// Holds a value indicating whether the result has completed.
        /// </summary>
        private bool _isCompleted;

        /// <summary>
        /// Holds the delegate that gets called once this result completes.
        /// </summary>
        private AsyncCallback _callback;

        /// <summary>
        /// Initializes a new instance of the ThmxAsyncResult class.
        /// </summary>
        /// <param name="callback">
        /// A System.AsyncCallback delegate that is invoked when the asynchronous operation completes.
        /// </param>
        public ThmxAsyncResult(AsyncCallback callback)
        {
            // The handle starts unsignalled and is set only once the result becomes completed.
            this.AsyncWaitHandle = new ManualResetEvent(false);
            this._callback = callback;
        }

        #region IAsyncResult Members

        /// <summary>
        /// Gets or sets the state of the asynchronous result to be used by the consumer of this result.
        /// </summary>
        public object AsyncState
        {
            get
            {
                return this._asyncState;
            }

            set
            {
                this._asyncState = value;
            }
        }

        /// <summary>
        /// Gets a wait handle that is used to wait for an asynchronous operation to complete.
        /// </summary>
        public WaitHandle AsyncWaitHandle { get; private set; }

        /// <summary>
        /// Gets a value that indicates whether the asynchronous operation completed synchronously.
        /// </summary>
        public bool CompletedSynchronously { get; internal set; }

        /// <summary>
        /// Gets a value that indicates whether the asynchronous operation is complete.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return this._isCompleted;
            }

            internal set
            {
                // Repeating the same value does nothing, so the wait handle is set and the
                // callback runs at most once for each change to true.
                if (value == this._isCompleted)
                    return;

                this._isCompleted = value;
                if (this._isCompleted)
                {
                    ((ManualResetEvent)this.AsyncWaitHandle).Set();
                    // The handle is set before the callback runs, so waiters are already released
                    // when the callback starts. The callback is invoked without a null check, so a
                    // callback must be supplied.
                    this._callback(this);
                }
            }
        }

        #endregion
    }
}
