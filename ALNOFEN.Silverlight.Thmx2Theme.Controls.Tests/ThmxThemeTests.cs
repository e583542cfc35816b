/*
 * Tests that ThmxTheme loads a .thmx theme over HTTP, caches it, and falls back to an empty
 * default state. Each test instance serves files from the "site" folder under the test's base
 * directory with an HttpListener on a free loopback port. It counts every request so a test can
 * tell cached loads from fetched ones. The Load helper drives one theme from setting ThemeUri to
 * the Default visual state by running the dispatcher. Application.Current's Host.Source points at
 * the client xap on that server, so relative addresses resolve against it.
 */
using Xunit;

// ThmxLoader and the cache manager hold static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALNOFEN.Silverlight.Thmx2Theme.Controls.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using ALNOFEN.Silverlight.Thmx2Theme.Client;
    using ALNOFEN.Silverlight.Thmx2Theme.Controls.Extensions;

    /// <summary>
    /// Loads themes through ThmxTheme from the sample site, served on 127.0.0.1 by a listener that counts requests.
    /// </summary>
    public sealed class ThmxThemeTests : IDisposable
    {
        /// <summary>
        /// Server-relative form, as the web part passes it in thmxUrl.
        /// </summary>
        private static readonly Uri ServerRelative = new Uri("/_catalogs/theme/office.thmx", UriKind.Relative);
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly HttpListener listener = new HttpListener();
        private readonly int port;
        private readonly Uri xap;
        private int requests;

        public ThmxThemeTests()
        {
            // Removing the application's isolated store first means no theme cached by an earlier
            // test is served, so each test's request count reflects only its own loads.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                store.Remove();
            // Binding port 0 lets the system pick a free port; the probe is stopped so the
            // HttpListener can take that port instead.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.listener.Prefixes.Add("http://127.0.0.1:" + this.port + "/");
            this.listener.Start();
            // Serve blocks in GetContext, so it runs on a pool thread while the test thread runs
            // the dispatcher.
            Task.Run(this.Serve);
            this.xap = new Uri("http://127.0.0.1:" + this.port + "/SiteAssets/ALNOFEN.Silverlight.Thmx2Theme.Client.xap");
            // Constructing an Application makes it Application.Current, whose Host.Source is what
            // relative theme addresses are resolved against.
            new Application().Host.Source = this.xap;
            // Every confirmation is refused unless a test sets OK.
            MessageBox.Answer = MessageBoxResult.Cancel;
        }

        /// <summary>
        /// The address ThmxTheme is expected to report as its ThemeUri: the thmx scheme with the
        /// listener's host, port and theme path.
        /// </summary>
        private Uri ThmxUri
        {
            get { return new Uri("thmx://127.0.0.1:" + this.port + "/_catalogs/theme/office.thmx"); }
        }

        public void Dispose()
        {
            // Closing stops the listener, so the blocked GetContext in Serve throws and is
            // swallowed by its filter.
            this.listener.Close();
        }

        [Fact]
        public void LoadsAServerRelativeThemeWithItsColoursAndFonts()
        {
            ThmxTheme theme = this.Load(ServerRelative);

            Assert.Equal(this.ThmxUri, theme.ThemeUri);
            // lt1 is a system colour: its lastClr is used.
            Assert.Equal(new[] { "#FF2A7AB0", "#FFD9822B", "#FFFAFAF5", "Verdana" }, Values(theme, "ThmxButton"));
            Assert.Equal(new[] { "#FF23395B", "#FFFAFAF5", "Georgia" }, Values(theme, "ThmxHeading"));
            // Exactly one request: the load is fetched once, not retried.
            Assert.Equal(1, this.requests);
        }

        [Theory]
        [InlineData("../_catalogs/theme/office.thmx")]
        [InlineData("http://127.0.0.1:{port}/_catalogs/theme/office.thmx")]
        public void AddressesRelativeToTheXapAndAbsoluteOnesReachTheSameTheme(string address)
        {
            // Resolved against the xap at /SiteAssets/…xap, "../_catalogs/theme/office.thmx" goes
            // up from /SiteAssets/ to the root, giving /_catalogs/theme/office.thmx, the same file
            // the absolute address names.
            ThmxTheme theme = this.Load(new Uri(address.Replace("{port}", this.port.ToString()), UriKind.RelativeOrAbsolute));

            Assert.Equal("#FF2A7AB0", Values(theme, "ThmxButton")[0]);
            Assert.Equal(1, this.requests);
        }

        [Fact]
        public void ACachedThemeIsServedWithoutARequestUnlessForceThemeReload()
        {
            this.Load(ServerRelative);
            // The second load comes from the cache, so the count stays at 1.
            ThmxTheme cached = this.Load(ServerRelative);
            Assert.Equal(1, this.requests);
            Assert.Equal("#FF2A7AB0", Values(cached, "ThmxButton")[0]);

            // ForceThemeReload bypasses the cache and fetches again, making a second request.
            ThmxTheme reloaded = this.Load(ServerRelative, forceThemeReload: true);
            Assert.Equal(2, this.requests);
            Assert.Equal("#FF2A7AB0", Values(reloaded, "ThmxButton")[0]);
        }

        [Theory]
        [InlineData("missing.thmx")]
        [InlineData("bad.thmx")]
        public void AThemeThatIsNotOnTheServerOrNotAThemeEndsInDefaultWithNoStyles(string file)
        {
            // bad.thmx exists but is not a zip; missing.thmx has no file, so Serve answers 404.
            // Either way one request is made.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "site", "_catalogs", "theme", "bad.thmx"), "not a zip");
            ThmxTheme theme = this.Load(new Uri("/_catalogs/theme/" + file, UriKind.Relative));

            Assert.Empty(theme.Resources);
            Assert.Equal(1, this.requests);

            // The request completes, with no response.
            WebRequest request = WebRequest.Create(theme.ThemeUri);
            // The bounded wait makes a callback that never comes fail the test rather than hang
            // it.
            ManualResetEventSlim completed = new ManualResetEventSlim();
            WebResponse response = null;
            request.BeginGetResponse(result => { response = request.EndGetResponse(result); completed.Set(); }, null);
            Assert.True(completed.Wait(Timeout));
            Assert.Null(response);
        }

        [Fact]
        public void CacheCleanButtonClearsTheStoreAndReloadsOnlyWhenConfirmed()
        {
            ThmxTheme theme = this.Load(ServerRelative);
            ButtonBase clean = (ButtonBase)theme.FindName("CacheCleanButton");
            ResourceDictionary first = theme.Resources;

            // The answer is still Cancel, so the click must change nothing. A zero-timeout
            // RunUntil with a true condition runs only the already queued actions, then returns.
            clean.Press();
            theme.Dispatcher.RunUntil(() => true, TimeSpan.Zero);
            Assert.Same(first, theme.Resources);
            Assert.Equal(1, this.requests);

            // Once confirmed, the store is cleared and the theme fetched again. This gives a new
            // Resources instance, a second request and a return to Default.
            MessageBox.Answer = MessageBoxResult.OK;
            clean.Press();
            Assert.True(theme.Dispatcher.RunUntil(() => theme.Resources != first, Timeout));
            Assert.Equal(2, this.requests);
            Assert.Equal("Default", theme.VisualState);
            Assert.Equal("#FF2A7AB0", Values(theme, "ThmxButton")[0]);
        }

        [Fact]
        public void StyleKeyGivesAnElementInsideALoadedThemeTheKeyedStyleOnLoaded()
        {
            // On a later visit the theme comes from the cache, before Loaded.
            this.Load(ServerRelative);
            // Not passed through Load: no template is applied and nothing is run until the tree is
            // loaded.
            ThmxTheme theme = new ThmxTheme { ThemeUri = ServerRelative };
            Style own = new Style();
            // keyed sits inside unknown inside the theme. outside is never placed in a theme, and
            // both unknown and outside start with the same own style.
            Button keyed = new Button(), unknown = new Button { Style = own }, outside = new Button { Style = own };
            ThmxStyle.SetStyleKey(keyed, "ThmxButton");
            ThmxStyle.SetStyleKey(unknown, "NoSuchStyle");
            ThmxStyle.SetStyleKey(outside, "ThmxButton");
            unknown.Content = keyed;
            theme.Content = unknown;

            // Setting RootVisual loads the tree, which queues each element's Loaded on the
            // dispatcher; the next line runs them.
            Application.Current.RootVisual = theme;
            theme.Dispatcher.RunUntil(() => true, TimeSpan.Zero);
            Assert.Same(theme.Resources["ThmxButton"], keyed.Style);
            // A key the theme's Resources lack leaves the element's own style.
            Assert.Same(own, unknown.Style);

            Application.Current.RootVisual = outside;
            outside.Dispatcher.RunUntil(() => true, TimeSpan.Zero);
            // With no enclosing theme, the key gives no style and the own one stays.
            Assert.Same(own, outside.Style);
        }

        [Fact]
        public void TheClientAppShowsItsContentInsideTheThemeThatThmxUrlNames()
        {
            App app = new App();
            // Host.Source must be set before Start, because Startup sets the relative ThemeUri at
            // once.
            app.Host.Source = this.xap;
            app.Start(new Dictionary<string, string> { { "thmxUrl", "/_catalogs/theme/office.thmx" } });
            ThmxTheme root = (ThmxTheme)app.RootVisual;
            Assert.Equal(this.ThmxUri, root.ThemeUri);
            Assert.True(root.Dispatcher.RunUntil(() => root.Resources.Contains("ThmxButton"), Timeout));

            App unthemed = new App();
            // An empty thmxUrl skips setting ThemeUri, so it stays null and no request is made.
            unthemed.Start(new Dictionary<string, string> { { "thmxUrl", "" } });
            Assert.Null(((ThmxTheme)unthemed.RootVisual).ThemeUri);
        }

        /// <summary>
        /// The setter values in the order the style's Setters hold them.
        /// </summary>
        private static string[] Values(ThmxTheme theme, string key)
        {
            return ((Style)theme.Resources[key]).Setters.Select(s => s.Value).ToArray();
        }

        /// <summary>
        /// ApplyTemplate must come before ThemeUri, since a visual state can be reached only once
        /// the template declares it. Right after the Uri is set the theme must be Loading, and it
        /// must reach Default within the timeout.
        /// </summary>
        private ThmxTheme Load(Uri themeUri, bool forceThemeReload = false)
        {
            ThmxTheme theme = new ThmxTheme { ForceThemeReload = forceThemeReload };
            theme.ApplyTemplate();
            theme.ThemeUri = themeUri;
            Assert.Equal("Loading", theme.VisualState);
            Assert.True(theme.Dispatcher.RunUntil(() => theme.VisualState == "Default", Timeout));
            return theme;
        }

        /// <summary>
        /// Maps each request's path under the site folder, for example /_catalogs/theme/office.thmx
        /// to BaseDirectory/site/_catalogs/theme/office.thmx. It returns the file's bytes, or 404
        /// when there is none.
        /// </summary>
        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = this.listener.GetContext();
                    // Counted before the file lookup, so 404s count too; Interlocked because the
                    // test thread reads the count.
                    Interlocked.Increment(ref this.requests);
                    string file = Path.Combine(AppContext.BaseDirectory, "site", context.Request.Url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file))
                        context.Response.OutputStream.Write(File.ReadAllBytes(file));
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception) when (!this.listener.IsListening)
            {
            }
        }
    }
}
