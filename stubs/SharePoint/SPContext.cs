// Stand-in for SharePoint's object model (Microsoft.SharePoint): the context of the current request and
// its web, whose URL and applied theme are given by whoever creates it (the page host).
namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public SPContext(SPWeb web)
        {
            this.Web = web;
        }

        /// <summary>
        /// Gets or sets the context of the current request; set by the page host.
        /// </summary>
        public static SPContext Current { get; set; }

        public SPWeb Web { get; private set; }
    }

    public class SPWeb
    {
        public SPWeb(string url, string themeUrl)
        {
            this.Url = url;
            this.ThemeUrl = themeUrl;
        }

        public string Url { get; private set; }

        /// <summary>
        /// Gets the URL of the .thmx theme the web has applied; null when it has none.
        /// </summary>
        internal string ThemeUrl { get; private set; }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    using System;

    public class ThmxTheme
    {
        /// <summary>
        /// Gets the server-relative URL of the theme the web has applied; null when it has none.
        /// </summary>
        public static string GetThemeUrlForWeb(SPWeb web)
        {
            return web.ThemeUrl == null ? null : new Uri(new Uri(web.Url), web.ThemeUrl).AbsolutePath;
        }
    }
}
