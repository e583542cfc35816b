namespace ALNOFEN.Silverlight.Thmx2Theme.Controls
{
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Provides methods to help manage styles loaded from Thmx requests.
    /// </summary>
    internal static class ThemeCacheManager
    {
        /// <summary>
        /// An event called when the isolated storage quota needs to be increased.
        /// </summary>
        public static event EventHandler<IsolatedStorageIncreaseEventArgs> IsolatedStorageIncreaseRequired;

        /// <summary>
        /// Gets a value indicating whether the specified theme Uri has been cached.
        /// </summary>
        /// <param name="uri">The theme Uri.</param>
        /// <returns>True if the theme has been cached, false otherwise.</returns>
        public static bool IsCached(Uri uri)
        {
            bool isCached = false;
            using (IsolatedStorageFile isolatedStorage =
                    IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The cache key is the only identity, so different hosts that have the same path
                // share one cached file.
                isCached = isolatedStorage.FileExists(GetCacheKey(uri));
            }

            return isCached;
        }

        /// <summary>
        /// Gets an stream representing the cached theme located at the specified Uri.
        /// </summary>
        /// <param name="uri">The theme Uri.</param>
        /// <param name="contentLength">Content length for the theme file</param>
        /// <returns>The memory stream of the cached theme.</returns>
        public static Stream GetCachedTheme(Uri uri, out long contentLength)
        {
            if (!IsCached(uri))
                throw new ArgumentException(
                    string.Format(
                        "Could not find a cached theme for the uri <{0}>", uri),
                    "uri");

            Stream retStream = null;
            using (IsolatedStorageFile isolatedStorage =
                IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream isolatedStorageStream =
                    new IsolatedStorageFileStream(GetCacheKey(uri), FileMode.Open,
                        isolatedStorage))
                {
                    contentLength = isolatedStorageStream.Length;
                    // The buffer is fixed at the file length and cannot grow, which is correct
                    // only while the file does not change during the copy.
                    retStream = new MemoryStream(new byte[contentLength], writable: true);
                    isolatedStorageStream.CopyTo(retStream);
                    retStream.Seek(0, SeekOrigin.Begin);
                }
            }

            return retStream;
        }

        /// <summary>
        /// Caches the specified theme contents.
        /// </summary>
        /// <param name="uri">The Uri of the theme</param>
        /// <param name="themeXaml">The contents of the theme</param>
        /// <returns>True if the theme was cached, false otherwise.</returns>
        public static bool CacheTheme(Uri uri, string themeXaml)
        {
            using (IsolatedStorageFile isolatedStorage =
                    IsolatedStorageFile.GetUserStoreForApplication())
            {
                int sizeOfStream = Encoding.UTF8.GetByteCount(themeXaml);
                // The check uses the UTF-8 byte count of the XAML and ignores file system
                // overhead.
                if (isolatedStorage.UsedSize + sizeOfStream > isolatedStorage.Quota)
                {
                    // The request asks for six times the current quota. For example, a quota of 1
                    // MB gives a request for 6 MB.
                    OnIsolatedStorageIncreaseRequired(isolatedStorage.Quota + (isolatedStorage.Quota * 5));
                    // Nothing is written when the quota is short, and the caller has to try again
                    // after the user increases the quota.
                    return false;
                }

                using (IsolatedStorageFileStream isolatedStorageStream =
                    isolatedStorage.CreateFile(GetCacheKey(uri)))
                {
                    StreamWriter sr = new StreamWriter(isolatedStorageStream);
                    sr.Write(themeXaml);
                    sr.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Converts a theme Uri into a cache key.
        /// </summary>
        /// <param name="uri">The theme Uri.</param>
        /// <returns>The corresponding cache key.</returns>
        private static string GetCacheKey(Uri uri)
        {
            var key = uri.AbsolutePath.TrimStart('/');
            // Example: "/themes/blue.thmx" becomes "themes_blue.xaml"; a path with no extension
            // gets ".xaml" added.
            return Path.ChangeExtension(key, ".xaml")
                .Replace('/', '_');
        }

        /// <summary>
        /// Called when the isolated storage requires a size increase.
        /// </summary>
        /// <param name="requiredSize">Required size of the isolated storage.</param>
        private static void OnIsolatedStorageIncreaseRequired(long requiredSize)
        {
            // The event is raised with a null sender because this class is static.
            if (IsolatedStorageIncreaseRequired != null)
                IsolatedStorageIncreaseRequired(null,
                    new IsolatedStorageIncreaseEventArgs(requiredSize));
        }
    }
}
