namespace ThemeSilverlightRegWebPart.Tests
{
    using Microsoft.SharePoint;
    using Xunit;

    public class SilverlightRegPartTests
    {
        [Fact]
        public void RendersTheClientXapOfTheWebWithTheWebsThemeAndAnInstallLink()
        {
            // The source is the web's URL plus the client xap under SiteAssets, and the web's
            // theme path goes into initParams as thmxUrl.
            string html = SharePointPage.Program.Render(new SPWeb("http://127.0.0.1:8080/sites/team", "/_catalogs/theme/office.thmx"));

            Assert.Contains("<param name=\"source\" value=\"http://127.0.0.1:8080/sites/team/SiteAssets/ALNOFEN.Silverlight.Thmx2Theme.Client.xap\">", html);
            Assert.Contains("<param name=\"initParams\" value=\"thmxUrl=/_catalogs/theme/office.thmx\">", html);
            Assert.Contains("<a href=\"http://go.microsoft.com/fwlink/?LinkID=149156&amp;v=4.0.50303.0\"><img src=", html);
        }

        [Fact]
        public void AWebWithoutAThemeGivesAnEmptyThmxUrl()
        {
            // A web with no theme gives thmxUrl with nothing after the equals sign.
            string html = SharePointPage.Program.Render(new SPWeb("http://127.0.0.1:8080", null));

            Assert.Contains("<param name=\"initParams\" value=\"thmxUrl=\">", html);
        }
    }
}
