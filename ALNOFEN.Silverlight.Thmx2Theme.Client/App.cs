namespace ALNOFEN.Silverlight.Thmx2Theme.Client
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ALNOFEN.Silverlight.Thmx2Theme.Controls;
    using ALNOFEN.Silverlight.Thmx2Theme.Controls.Extensions;

    /// <summary>
    /// The app the web part loads: shows its content inside the theme that initParams' thmxUrl names.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            this.Startup += (s, e) =>
            {
                ThmxTheme theme = new ThmxTheme();
                string thmxUrl = e.InitParams["thmxUrl"];
                // A server-relative URL is kept relative: on Unix a leading '/' would read as a file path.
                if (!string.IsNullOrEmpty(thmxUrl))
                    theme.ThemeUri = new Uri(thmxUrl, thmxUrl.StartsWith("/") ? UriKind.Relative : UriKind.RelativeOrAbsolute);

                Button button = new Button { Content = "Themed with the site's theme" };
                ThmxStyle.SetStyleKey(button, "ThmxButton");
                theme.Content = button;
                this.RootVisual = theme;
            };
        }
    }
}
