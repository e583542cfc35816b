// Stand-in for the SharePoint page that hosts the web part, doing SharePoint's part and no more: it makes the
// web from its arguments (web URL, theme URL), sets SPContext.Current, has SilverlightRegPart build its child
// controls and renders them with System.Web as the web part zone's chrome would, inside a plain page.
namespace SharePointPage
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Web.UI;
    using Microsoft.SharePoint;
    using ThemeSilverlightRegWebPart.SilverlightRegPart;

    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("<html><body>");
            Console.WriteLine(Render(new SPWeb(args[0], args.Length > 1 ? args[1] : null)));
            Console.WriteLine("</body></html>");
        }

        /// <summary>
        /// Renders the web part for a request to the web.
        /// </summary>
        public static string Render(SPWeb web)
        {
            SPContext.Current = new SPContext(web);
            SilverlightRegPart part = new SilverlightRegPart();
            // The page's life cycle has the part build its children; Mono's WebPart cannot render its own panel
            // (its Direction throws NotImplementedException), so the children are rendered as the chrome does.
            typeof(Control).GetMethod("EnsureChildControls", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, null);
            StringWriter html = new StringWriter();
            using (HtmlTextWriter writer = new HtmlTextWriter(html))
            {
                foreach (Control control in part.Controls)
                    control.RenderControl(writer);
            }
            return html.ToString();
        }
    }
}
