/*
 * Renders a Silverlight plug-in inside a SharePoint web part. It loads the plug-in package from
 * the current site's SiteAssets library and passes it the site's theme URL. CreateChildControls
 * builds an object element, adds param children made by createParamControl, and nests a fallback
 * install link inside it.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;



namespace ThemeSilverlightRegWebPart.SilverlightRegPart
{
    [ToolboxItemAttribute(false)]
    public class SilverlightRegPart : WebPart
    {

        /// <summary>
        /// The package is looked up by this file name in the current web's SiteAssets library, so
        /// it must be uploaded there for the plug-in to load.
        /// </summary>
        private static string XAP_FILE = "ALNOFEN.Silverlight.Thmx2Theme.Client.xap";

        protected override void CreateChildControls()
        {
            // The path is built from the current web's URL, so each site loads the package from
            // its own SiteAssets library.
            string src = SPContext.Current.Web.Url + "/SiteAssets/" + XAP_FILE;
            HtmlGenericControl silverlightControlHost = new HtmlGenericControl("object");
            silverlightControlHost.Attributes.Add("data", "data:application/x-silverlight-2");
            silverlightControlHost.Attributes.Add("type", "application/x-silverlight-2");
            silverlightControlHost.Attributes.Add("width", "440");
            silverlightControlHost.Attributes.Add("height", "310");
            
            silverlightControlHost.Controls.Add(createParamControl("source", src));
            silverlightControlHost.Controls.Add(createParamControl("background", "white"));
            silverlightControlHost.Controls.Add(createParamControl("minRuntimeVersion", "4.0.50303.0"));
            silverlightControlHost.Controls.Add(createParamControl("autoUpgrade", "true"));
            // Hands the package the current web's theme file URL under the key thmxUrl.
            silverlightControlHost.Controls.Add(createParamControl("initParams", "thmxUrl=" + ThmxTheme.GetThemeUrlForWeb(SPContext.Current.Web)));

            // Content inside the object element that is not a param is fallback, which the browser
            // shows only when the plug-in cannot load.
            HtmlAnchor anchor = new HtmlAnchor();
            anchor.HRef = "http://go.microsoft.com/fwlink/?LinkID=149156&v=4.0.50303.0";
            anchor.Style.Clear();
            
            HtmlImage image = new HtmlImage();            
            image.Src = "http://go.microsoft.com/fwlink/?LinkId=161376";
            image.Alt = "Get Microsoft Silverlight";
            image.Border = 0;
            image.Style.Clear();
                      
            anchor.Controls.Add(image);            
            silverlightControlHost.Controls.Add(anchor);            
            this.Controls.Add(silverlightControlHost);
        }



        /// <summary>
        /// Returns a new param element holding one name/value pair; it has no effect until the
        /// caller adds it under the object element.
        /// </summary>
        private HtmlGenericControl createParamControl(string name, string val)
        {
            HtmlGenericControl paramControl = new HtmlGenericControl("param");
            paramControl.Attributes.Add("name", name);
            paramControl.Attributes.Add("value", val);
            return paramControl;
        }


    }
}
