namespace ALNOFEN.Silverlight.Thmx2Theme.Controls
{
    using System;

    /// <summary>
    /// Provides a base class for event arguments which contain a carry a single payload value.
    /// </summary>
    /// <typeparam name="T">The class of the payload.</typeparam>
    public class PayloadEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Backing field for the Payload property.
        /// </summary>
        private T payload;

        /// <summary>
        /// Initializes a new instance of the PayloadEventArgs class.
        /// </summary>
        /// <param name="payload">The payload value for the event.</param>
        public PayloadEventArgs(T payload)
        {
            // The value is fixed once here because the setter is private, so handlers that receive
            // these arguments cannot replace the payload.
            this.Payload = payload;
        }

        /// <summary>
        /// Gets the payload of the event.
        /// </summary>
        public T Payload
        {
            get { return this.payload; }
            // Kept private so the payload stays read-only to subscribers once the event has been
            // raised.
            private set { this.payload = value; }
        }
    }
}
