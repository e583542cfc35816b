namespace ALNOFEN.Silverlight.Thmx2Theme.Controls
{
    using System;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Provides access to the response from a Thmx request.
    /// </summary>
    public class ThmxResponse : WebResponse
    {
        /// <summary>
        /// Holds the length of the XAML theme.
        /// </summary>
        private long _contentLength = 0;

        /// <summary>
        /// Internal stream to hold Thmx2Theme
        /// </summary>
        private MemoryStream _stream;

        /// <summary>
        /// Uri of the Thmx
        /// </summary>
        private Uri _uri;

        /// <summary>
        /// Initializes a new instance of the ThmxResponse class.
        /// </summary>
        /// <param name="uri">The Thmx Uri.</param>
        public ThmxResponse(Uri uri)
        {
            this._uri = uri;
        }

        /// <summary>
        /// Initializes a new instance of the ThmxResponse class using a specified
        /// stream.
        /// </summary>
        /// <param name="stream">The stream to use.</param>
        public ThmxResponse(Stream stream)
        {
            this._stream = new MemoryStream();
            // The source stream is copied into a buffer owned by this response, so the caller may
            // dispose the source afterwards and the content can still be read again.
            stream.CopyTo(this._stream);
            this._stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Gets the stream that contains the response from the remote resource.
        /// </summary>
        /// <returns>A System.IO.Stream containing the response to the caller.</returns>
        public override Stream GetResponseStream()
        {
            if (this._stream != null)
                return this._stream;

            // This path runs only for the Uri constructor, and it throws an ArgumentException when
            // the theme has not been cached yet.
            Stream isolatedStorageStream =
                ThemeCacheManager.GetCachedTheme(this._uri, out this._contentLength);
            // The length is cast to int to size the buffer, which presumes a cached theme well
            // under two gigabytes.
            this._stream = new MemoryStream((int)isolatedStorageStream.Length);
            isolatedStorageStream.CopyTo(this._stream);
            // The position is rewound so that readers start at the first byte and not at the end
            // left by the copy.
            this._stream.Seek(0, SeekOrigin.Begin);
            isolatedStorageStream.Close();
            return this._stream;
        }

        /// <summary>
        /// Closes the stream.
        /// </summary>
        public override void Close()
        {
            if (this._stream != null)
                this._stream.Close();
        }

        /// <summary>
        /// Gets the length of the content returned by the Thmx request.
        /// </summary>
        public override long ContentLength
        {
            get
            {
                // This stays zero for a response built from a stream, and before GetResponseStream
                // has been called for a Uri response.
                return this._contentLength;
            }
        }

        /// <summary>
        /// Gets the Content Type of the data stream.
        /// </summary>
        public override string ContentType
        {
            get
            {
                return "application/octet-stream";
            }
        }

        /// <summary>
        /// Gets the URI identifying the resource for this reply.
        /// </summary>
        public override Uri ResponseUri
        {
            get
            {
                return this._uri;
            }
        }
    }
}
