/*
 * Turns an Office theme package into XAML text by filling a template. The constructor reads the
 * embedded template once. ConvertTheme then opens the package as a zip, pulls out the theme part
 * at ThmxThemeUri, and looks up twelve colour slots and two font slots by their DrawingML element
 * names. It swaps each matching brace token in the template text for the value found. Both lookup
 * helpers return the first match and throw when none exists, so a theme part missing any slot
 * fails the whole conversion.
 */
namespace ALNOFEN.Silverlight.Thmx2Theme.Controls
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Resources;
    using System.Xml.Linq;

    /// <summary>
    /// Converts a Thmx theme file into a locally usable theme.
    /// </summary>
    internal class ThemeConverter
    {
        ///<summary>
        /// Contains the default xml theme template used to convert thmx to
        /// a local format theme.
        ///</summary>
        private string _template;

        /// <summary>
        /// Initializes a new instance of the ThemeConverter class.
        /// </summary>
        public ThemeConverter()
        {
            Stream stmTemplate;
            StreamReader rTemplate;
            // The name must match the manifest name of the embedded template exactly; otherwise
            // the stream is null, building the StreamReader throws, and the converter cannot be
            // constructed.
            stmTemplate = this.GetType().Assembly
                .GetManifestResourceStream("ALNOFEN.Silverlight.Thmx2Theme.Controls.theme_template.xml");
            rTemplate = new StreamReader(stmTemplate);
            this._template = rTemplate.ReadToEnd();
            stmTemplate.Close();
        }

        #region Public Methods

        /// <summary>
        /// Performs the actual thmx theme file conversion.
        /// </summary>
        /// <param name="thmxFile">The thmx theme stream.</param>
        /// <returns>Returns the converted theme.</returns>
        public string ConvertTheme(Stream thmxFile)
        {
            // Wrapping the package stream lets Application.GetResourceStream treat it as a zip and
            // extract the part named by ThmxThemeUri.
            StreamResourceInfo info = new StreamResourceInfo(thmxFile, null);
            var thmx = Application.GetResourceStream(info, new Uri(ThmxThemeUri, UriKind.Relative));
            XDocument thmxDoc = XDocument.Load(thmx.Stream);
            thmx.Stream.Close();
            XDocument xDoc = XDocument.Parse(thmxDoc.ToString());

            string thmx_dk1RGB, thmx_dk2RGB, thmx_lt1RGB, thmx_lt2RGB,
                thmx_a1RGB, thmx_a2RGB, thmx_a3RGB, thmx_a4RGB, thmx_a5RGB,
                thmx_a6RGB, thmx_hlinkRGB, thmx_flinkRGB, thmx_majFont,
                      thmx_minFont;

            // Each lookup yields the hex text of the slot's srgbClr val, or lastClr for a system
            // colour; e.g. an accent1 holding srgbClr val="1F497D" yields "1F497D".
            thmx_dk1RGB = GetRGBFromTheme(xDoc, thmx_dk1);
            thmx_dk2RGB = GetRGBFromTheme(xDoc, thmx_dk2);
            thmx_lt1RGB = GetRGBFromTheme(xDoc, thmx_lt1);
            thmx_lt2RGB = GetRGBFromTheme(xDoc, thmx_lt2);
            thmx_a1RGB = GetRGBFromTheme(xDoc, thmx_a1);
            thmx_a2RGB = GetRGBFromTheme(xDoc, thmx_a2);
            thmx_a3RGB = GetRGBFromTheme(xDoc, thmx_a3);
            thmx_a4RGB = GetRGBFromTheme(xDoc, thmx_a4);
            thmx_a5RGB = GetRGBFromTheme(xDoc, thmx_a5);
            thmx_a6RGB = GetRGBFromTheme(xDoc, thmx_a6);
            thmx_hlinkRGB = GetRGBFromTheme(xDoc, thmx_hlink);
            thmx_flinkRGB = GetRGBFromTheme(xDoc, thmx_flink);
            // Fonts come from the typeface attribute of the first latin element under majorFont
            // and minorFont.
            thmx_majFont = GetFontFamilyFromTheme(xDoc, thmx_majfont);
            thmx_minFont = GetFontFamilyFromTheme(xDoc, thmx_minfont);

            // The template must be well-formed XML to parse; ToString then reformats it and drops
            // any XML declaration before the tokens are replaced.
            XDocument xamlDocMaster = XDocument.Parse(this._template);
            string xamlDocMasterString = xamlDocMaster.ToString();

            // Replace swaps every occurrence, so a token used in several places gets the same
            // value everywhere; e.g. each "{a1}" becomes "1F497D" for the accent1 above. Tokens
            // absent from the template are skipped, and because no token contains another, the
            // order of these calls does not change the result.
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_dk1, thmx_dk1RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_dk2, thmx_dk2RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_lt1, thmx_lt1RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_lt2, thmx_lt2RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_a1, thmx_a1RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_a2, thmx_a2RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_a3, thmx_a3RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_a4, thmx_a4RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_a5, thmx_a5RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_a6, thmx_a6RGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_hlink, thmx_hlinkRGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_flink, thmx_flinkRGB);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_majfont, thmx_majFont);
            xamlDocMasterString = xamlDocMasterString.Replace(xaml_minfont, thmx_minFont);

            return xamlDocMasterString;
        }

        #endregion

        #region THMX Constants

        /// <summary>
        /// Every element lookup qualifies its name with this DrawingML namespace, so same-named
        /// elements in other namespaces are not matched.
        /// </summary>
        public static string ThmxNamespace = "http://schemas.openxmlformats.org/drawingml/2006/main";

        public static string ThmxThemeUri = @"theme/theme/theme1.xml";
        /// <summary>
        /// These are DrawingML colour-scheme slot names: the dark and light pairs, six accents, and
        /// the hyperlink and followed-hyperlink colours.
        /// </summary>
        private static string thmx_dk1 = @"dk1";
        private static string thmx_dk2 = @"dk2";
        private static string thmx_lt1 = @"lt1";
        private static string thmx_lt2 = @"lt2";
        private static string thmx_a1 = @"accent1";
        private static string thmx_a2 = @"accent2";
        private static string thmx_a3 = @"accent3";
        private static string thmx_a4 = @"accent4";
        private static string thmx_a5 = @"accent5";
        private static string thmx_a6 = @"accent6";
        private static string thmx_hlink = @"hlink";
        private static string thmx_flink = @"folHlink";
        /// <summary>
        /// These are font-scheme elements whose latin child supplies the typeface.
        /// </summary>
        private static string thmx_majfont = @"majorFont";
        private static string thmx_minfont = @"minorFont";
        /// <summary>
        /// These are the template placeholders; each pairs with the thmx name of the same slot
        /// above when ConvertTheme replaces it.
        /// </summary>
        private static string xaml_dk1 = "{dk1}";
        private static string xaml_dk2 = "{dk2}";
        private static string xaml_lt1 = "{lt1}";
        private static string xaml_lt2 = "{lt2}";
        private static string xaml_a1 = "{a1}";
        private static string xaml_a2 = "{a2}";
        private static string xaml_a3 = "{a3}";
        private static string xaml_a4 = "{a4}";
        private static string xaml_a5 = "{a5}";
        private static string xaml_a6 = "{a6}";
        private static string xaml_hlink = "{hlink}";
        private static string xaml_flink = "{flink}";
        private static string xaml_majfont = "{majfont}";
        private static string xaml_minfont = "{minfont}";
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// The method first searches srgbClr under every element named ElementName. If none exists,
        /// FirstOrDefault yields null and reading Value throws; a missing val attribute throws too.
        /// The catch then searches sysClr and reads lastClr instead. If that also finds nothing,
        /// the exception raised in the catch reaches ConvertTheme.
        /// </summary>
        private static string GetRGBFromTheme(XDocument XDocTheme, string ElementName)
        {
            XNamespace aNs = ThmxNamespace;
            try
            {
                var xmlElements = from ele in XDocTheme.Descendants(aNs + ElementName).Descendants(aNs + "srgbClr")
                                  select new
                                  {
                                      Value = ele.Attribute("val").Value
                                  };
                return xmlElements.FirstOrDefault().Value;
            }
            catch
            {
                var xmlElements = from ele in XDocTheme.Descendants(aNs + ElementName).Descendants(aNs + "sysClr")
                                  select new
                                  {
                                      Value = ele.Attribute("lastClr").Value
                                  };
                return xmlElements.FirstOrDefault().Value;
            }
        }

        /// <summary>
        /// This uses the same first-match search over latin elements but has no fallback, so a slot
        /// without a latin element or typeface attribute throws.
        /// </summary>
        private static string GetFontFamilyFromTheme(XDocument XDocTheme, string ElementName)
        {
            XNamespace aNs = ThmxNamespace;
            var xmlElements = from ele in XDocTheme.Descendants(aNs + ElementName).Descendants(aNs + "latin")
                              select new
                              {
                                  Value = ele.Attribute("typeface").Value
                              };
            return xmlElements.FirstOrDefault().Value;
        }

        #endregion
    }
}
