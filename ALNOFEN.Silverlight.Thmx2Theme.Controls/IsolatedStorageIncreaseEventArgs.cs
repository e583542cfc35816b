namespace ALNOFEN.Silverlight.Thmx2Theme.Controls
{
    using System;

    /// <summary>
    /// Carries information about the needed size of the Silverlight isolated 
    /// storage.
    /// </summary>
    public class IsolatedStorageIncreaseEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the IsolatedStorageIncreaseEventArgs class.
        /// </summary>
        /// <param name="requiredSize">The required size of the isolated storage.</param>
        public IsolatedStorageIncreaseEventArgs(long requiredSize)
        {
            // This is the total quota to request in bytes, not the extra amount needed.
            this.RequiredSize = requiredSize;
        }

        /// <summary>
        /// Gets the required size of the Silverlight isolated storage.
        /// </summary>
        public long RequiredSize { get; private set; }
    }
}
