// Stand-in for the Silverlight Toolkit's System.Windows.Controls.Theming.Theme: a ContentControl whose
// ThemeUri names a XAML resource dictionary; the keyed styles read from it become its Resources.
namespace System.Windows.Controls.Theming
{
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;

    public class Theme : ContentControl
    {
        public static readonly DependencyProperty ThemeUriProperty =
            DependencyProperty.Register("ThemeUri", typeof(Uri), typeof(Theme),
                new PropertyMetadata(null, (d, e) => ((Theme)d).OnThemeUriPropertyChanged((Uri)e.OldValue, (Uri)e.NewValue)));

        public Uri ThemeUri
        {
            get { return (Uri)this.GetValue(ThemeUriProperty); }
            set { this.SetValue(ThemeUriProperty, value); }
        }

        /// <summary>
        /// Requests the theme, relative to the xap when newValue is relative; no Uri, or a request that never
        /// completes or gives no response, leaves the Resources as they were.
        /// </summary>
        protected virtual void OnThemeUriPropertyChanged(Uri oldValue, Uri newValue)
        {
            if (newValue == null)
                return;
            Uri uri = newValue.IsAbsoluteUri ? newValue : new Uri(Application.Current.Host.Source, newValue);
            WebRequest request = WebRequest.Create(uri);
            // The response is read on the UI thread, to which the styles it gives belong.
            request.BeginGetResponse(result => this.Dispatcher.BeginInvoke(() =>
            {
                XDocument xaml;
                WebResponse response = request.EndGetResponse(result);
                if (response == null)
                    return;
                using (Stream stream = response.GetResponseStream())
                    xaml = XDocument.Load(stream);
                ResourceDictionary resources = new ResourceDictionary();
                foreach (XElement element in xaml.Root.Elements().Where(e => e.Name.LocalName == "Style"))
                {
                    string targetType = ((string)element.Attribute("TargetType")).Split(':').Last();
                    Style style = new Style { TargetType = typeof(Theme).Assembly.GetTypes().FirstOrDefault(t => t.Name == targetType) };
                    foreach (XElement setter in element.Elements().Where(e => e.Name.LocalName == "Setter"))
                        style.Setters.Add(new Setter { Property = (string)setter.Attribute("Property"), Value = (string)setter.Attribute("Value") });
                    resources[(string)element.Attribute(XamlNamespace + "Key")] = style;
                }
                this.Resources = resources;
            }), null);
        }
    }
}
