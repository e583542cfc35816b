/*
 * Themes controls from Office theme packages. It rewrites .thmx ThemeUri values to the thmx scheme
 * that ThmxLoader registers, so the base Theme loads them through ThmxRequest. Load results and
 * cache-quota requests arrive through static events of ThmxLoader and ThemeCacheManager, and
 * SetState turns them into three visual states. Template buttons either raise the isolated-storage
 * quota or clear the store. Both then reload by calling the base handler with the current, already
 * rewritten Uri.
 */
namespace ALNOFEN.Silverlight.Thmx2Theme.Controls
{
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Controls.Theming;

    ///<summary>
    /// Themes controls using the Microsoft Office (*.thmx) format.
    ///</summary>
    [TemplatePart(Name = "CacheIncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "CacheCleanButton", Type = typeof(ButtonBase))]
    [TemplateVisualState(GroupName = "LoadingStates", Name = "Default")]
    [TemplateVisualState(GroupName = "LoadingStates", Name = "Loading")]
    [TemplateVisualState(GroupName = "LoadingStates", Name = "CacheIncreaseRequired")]
    public class ThmxTheme : Theme
    {
        /// <summary>
        /// These flags are read by SetState, where a pending quota increase outranks loading.
        /// _requiredCacheSize holds the size from the latest cache-increase event and is handed to
        /// IncreaseQuotaTo.
        /// </summary>
        private bool _needsCacheIncrease;
        private long _requiredCacheSize;
        private bool _isLoadingTheme;

        /// <summary>
        /// get or set whether reload theme even if it in use from isolated storages.
        /// </summary>
        public bool ForceThemeReload { get; set; }

        ///<summary>
        ///Initializes a new instance of the ThmxTheme class.
        ///</summary>
        public ThmxTheme()
        {
            this.DefaultStyleKey = typeof(ThmxTheme);
            // Each instance reinitializes the shared loader with its own dispatcher and subscribes
            // to static events, so every ThmxTheme hears about every theme load.
            ThmxLoader.Initialize(this.Dispatcher);
            ThmxLoader.ThemeLoaded += this.OnThemeLoaded;
            ThmxLoader.ThemeLoadingFailed += this.OnThemeLoadingFailed;
            ThemeCacheManager.IsolatedStorageIncreaseRequired +=
                this.OnCacheIncreaseRequired;
        }

        ///<summary>
        ///Applies the control template and hooks up the cache buttons of the
        ///template.
        ///</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase cmdCacheButton = this.GetTemplateChild
                ("CacheIncreaseButton") as ButtonBase;
            if (cmdCacheButton != null)
            {
                // Silverlight grants IncreaseQuotaTo only from a user-initiated handler such as
                // this click, and the call returns true only if the user accepts.
                cmdCacheButton.Click += (s, e) =>
                {
                    using (IsolatedStorageFile isolatedStorage =
                        IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (isolatedStorage.IncreaseQuotaTo(this._requiredCacheSize))
                        {
                            this._needsCacheIncrease = false;
                            // On acceptance, the load reruns through the base handler with the
                            // unchanged Uri, skipping this class's rewrite. _isLoadingTheme stays
                            // set, and the visual state next changes when ThmxLoader reports the
                            // outcome.
                            base.OnThemeUriPropertyChanged(this.ThemeUri, this.ThemeUri);
                        }
                        else
                        {
                            // If the user refuses, both flags are dropped and the control returns
                            // to Default without retrying.
                            this._needsCacheIncrease = false;
                            this._isLoadingTheme = false;
                            this.SetState();
                        }
                    }
                };
            }

            cmdCacheButton = this.GetTemplateChild("CacheCleanButton") as ButtonBase;
            if (cmdCacheButton != null)
            {
                cmdCacheButton.Click += (s, e) =>
                {
                    if (MessageBox.Show("Are you sure you want to clear the cache?", "Are you sure?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        using (IsolatedStorageFile isolatedStorage =
                            IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            this._needsCacheIncrease = false;
                            // Remove deletes the application's whole user store, not only cached
                            // themes, so IsCached then returns false for every theme.
                            isolatedStorage.Remove();
                            base.OnThemeUriPropertyChanged(this.ThemeUri, this.ThemeUri);
                        }
                    }
                };
            }

            // State may have changed before the template existed, so it is applied once the parts
            // are available.
            this.SetState();
        }

        private void OnThemeLoaded(object sender, PayloadEventArgs<Uri> e)
        {
            // Uri's == compares values, so only the instance whose ThemeUri matches leaves
            // Loading. ThmxLoader already posts these events to the UI thread.
            if (e.Payload == this.ThemeUri)
            {
                this._isLoadingTheme = false;
                this.SetState();
            }
        }

        private void OnThemeLoadingFailed(object sender, PayloadEventArgs<Uri> e)
        {
            // A failed load also ends Loading; there is no failure state, so the control shows
            // Default.
            if (e.Payload == this.ThemeUri)
            {
                this._isLoadingTheme = false;
                this.SetState();
            }
        }

        private void OnCacheIncreaseRequired(object sender, IsolatedStorageIncreaseEventArgs e)
        {
            // The update is posted to this control's dispatcher whatever thread raised the event.
            // It is not filtered by Uri, so every instance switches state. The size asked for is
            // six times the current quota; e.g. a 1 MB quota leads to a 6 MB request.
            this.Dispatcher.BeginInvoke(() =>
            {
                this._requiredCacheSize = e.RequiredSize;
                this._needsCacheIncrease = true;
                this.SetState();
            });
        }

        ///<summary>
        ///Handles changes to the ThemeUri DependencyProperty.
        ///</summary>
        ///<param name="oldValue">Old Uri value</param>
        ///<param name="newValue">New Uri value</param>
        protected override void OnThemeUriPropertyChanged(Uri oldValue, Uri newValue)
        {
            // turn off cache increase requests
            this._needsCacheIncrease = false;

            // only convert if its a THMX theme
            if (newValue != null && Path.GetExtension(newValue.OriginalString).Equals(".thmx",
                StringComparison.OrdinalIgnoreCase))
            {
                // Loading is shown before the rewrite, and the reassignment below runs this method
                // again.
                _isLoadingTheme = true;
                this.SetState();

                Uri themeUri = null;

                //relative url, is relative to xap package
                if (!newValue.IsAbsoluteUri)
                {
                    // A leading slash keeps the path as given on the XAP's host and port; e.g.
                    // "/Themes/a.thmx" keeps that path under the thmx scheme with an explicit
                    // port.
                    if (newValue.OriginalString.StartsWith("/")) //absolute path
                    {
                        themeUri = new Uri(string.Format("{0}://{1}:{2}{3}",
                            ThmxLoader.THMX_SCHEME,
                            Application.Current.Host.Source.Host,
                            Application.Current.Host.Source.Port,
                            newValue.OriginalString));
                    }
                    else //relative path
                    {
                        // Relative paths resolve against the XAP's folder: for a XAP at
                        // /ClientBin/App.xap, relBase is "/ClientBin/" and "Themes/a.thmx" becomes
                        // "/ClientBin/Themes/a.thmx". With no slash found, relBase stays empty.
                        string relBase = "";

                        var slashIndex =
                            Application.Current.Host.Source.AbsolutePath.LastIndexOf('/');
                        if (slashIndex >= 0)
                            relBase = Application.Current.Host.Source.AbsolutePath
                                .Substring(0, slashIndex) + "/";

                        themeUri = new Uri(string.Format("{0}://{1}:{2}{3}{4}",
                            ThmxLoader.THMX_SCHEME,
                            Application.Current.Host.Source.Host,
                            Application.Current.Host.Source.Port, relBase, newValue.OriginalString));
                    }
                    if (ForceThemeReload)
                    {
                        // The query lies outside AbsolutePath, so GetCacheKey gives the same cache
                        // key with or without it.
                        themeUri = new Uri(themeUri.ToString() + "?forceThemeReload=1");
                    }
                    // Assigning ThemeUri raises this handler again with the rewritten value.
                    this.ThemeUri = themeUri;
                }
                else if (newValue.Scheme != ThmxLoader.THMX_SCHEME)
                {
                    // Only the scheme is rewritten, so "https" becomes "thmxs" and the path keeps
                    // its text.
                    themeUri = new Uri(newValue.Scheme.Replace(
                        "http", ThmxLoader.THMX_SCHEME) + newValue.ToString().Substring(newValue.Scheme.Length));
                    // This is the same optional suffix as for relative Uris.
                    if (ForceThemeReload)
                    {
                        themeUri = new Uri(themeUri.ToString() + "?forceThemeReload=1");
                    }
                    this.ThemeUri = themeUri;
                }
                else
                {
                    // The Uri already uses the thmx scheme, typically from a reassignment above,
                    // so the base Theme loads it through ThmxLoader's request.
                    base.OnThemeUriPropertyChanged(oldValue, newValue);
                }
            }
            else
            {
                // Null Uris and non-.thmx files get the base Theme's own handling.
                base.OnThemeUriPropertyChanged(oldValue, newValue);
            }
        }

        /// <summary>
        /// Sets the current visual state of the control and its template parts.
        /// </summary>
        protected virtual void SetState()
        {
            // States are checked in priority order: CacheIncreaseRequired, then Loading, then
            // Default. Transitions are off, so each switch is immediate.
            if (this._needsCacheIncrease)
            {
                VisualStateManager.GoToState(this, "CacheIncreaseRequired", false);
                return;
            }

            if (this._isLoadingTheme)
            {
                VisualStateManager.GoToState(this, "Loading", false);
                return;
            }

            VisualStateManager.GoToState(this, "Default", false);
        }
    }
}
