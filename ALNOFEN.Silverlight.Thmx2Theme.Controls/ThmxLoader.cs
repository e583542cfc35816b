namespace ALNOFEN.Silverlight.Thmx2Theme.Controls
{
    using System;
    using System.Net;
    using System.Windows.Threading;

    /// <summary>
    /// Provides a loader for loading Silverlight Themes from the Microsoft Office (*.thmx) format.
    /// </summary>
    internal class ThmxLoader : IWebRequestCreate
    {
        /// <summary>
        /// The thmx scheme.
        /// </summary>
        public static readonly string THMX_SCHEME = "thmx";

        /// <summary>
        /// The shared loader for thmx:// scheme uris.
        /// </summary>
        private static ThmxLoader _loader;

        /// <summary>
        /// A dispatcher used to fire events on the UI thread.
        /// </summary>
        private static Dispatcher _dispatcher;

        /// <summary>
        /// Initializes a new instance of the ThmxLoader class.
        /// </summary>
        private ThmxLoader()
        {
        }

        /// <summary>
        /// Initializes the ThmxLoader class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher associated with the UI thread.</param>
        public static void Initialize(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _loader = new ThmxLoader();
            WebRequest.RegisterPrefix(THMX_SCHEME, _loader);
        }

        #region IWebRequestCreate Members

        /// <summary>
        /// Creates a ThmxRequest instance.
        /// </summary>
        /// <param name="uri">The Uri to use for the request.</param>
        /// <returns>A ThmxRequest instance.</returns>
        public WebRequest Create(Uri uri)
        {
            ThmxRequest req = new ThmxRequest(uri);

            EventHandler<PayloadEventArgs<Uri>> handler = null;
            EventHandler<PayloadEventArgs<Uri>> failHandler = null;

            handler = (s, e) =>
                {
                    // Both handlers are removed on either outcome, so each request reports only
                    // once and does not keep the handlers attached.
                    req.ResponseRead -= handler;
                    req.DownloadFailed -= failHandler;
                    if (ThemeLoaded != null)
                    {
                        // The event is re-raised on the UI thread because ThmxTheme updates its
                        // visual state in response.
                        _dispatcher.BeginInvoke(() => ThemeLoaded(this, e));
                    }
                };

            failHandler = (s, e) =>
                {
                    req.DownloadFailed -= failHandler;
                    req.ResponseRead -= handler;
                    
                    if (ThemeLoadingFailed != null)
                    {
                        _dispatcher.BeginInvoke(() => ThemeLoadingFailed(this, e));
                    }
                };
            req.ResponseRead += handler;
            req.DownloadFailed += failHandler;

            return req;
        }

        /// <summary>
        /// An event called when the requested theme has loaded.
        /// </summary>
        public static event EventHandler<PayloadEventArgs<Uri>> ThemeLoaded;

        /// <summary>
        /// An event called when loading of the requested theme fails.
        /// </summary>
        public static event EventHandler<PayloadEventArgs<Uri>> ThemeLoadingFailed;
        #endregion
    }
}
