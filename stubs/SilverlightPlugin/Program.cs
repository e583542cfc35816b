// Stand-in for the browser's Silverlight plug-in and its renderer, doing the plug-in's part and no more: it
// reads a page on standard input, takes the <object>'s source and initParams, loads the app whose assembly is
// named like the xap, starts it, applies the root's template, runs the dispatcher until the root has left
// Loading (10 seconds at most), and prints what the app shows in place of drawing it.
namespace SilverlightPlugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Theming;

    public static class Program
    {
        public static void Main()
        {
            Dictionary<string, string> param = Regex.Matches(Console.In.ReadToEnd(), "<param name=\"(\\w+)\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            Uri source = new Uri(param["source"]);
            Type appType = Assembly.Load(Path.GetFileNameWithoutExtension(source.AbsolutePath)).GetTypes()
                .First(t => t.IsSubclassOf(typeof(Application)));
            Application app = (Application)Activator.CreateInstance(appType);
            app.Host.Source = source;
            string initParams;
            param.TryGetValue("initParams", out initParams);
            app.Start((initParams ?? "").Split(',').Where(p => p.Length > 0)
                .ToDictionary(p => p.Split('=')[0], p => p.Substring(p.IndexOf('=') + 1)));

            Control root = (Control)app.RootVisual;
            root.ApplyTemplate();
            root.Dispatcher.RunUntil(() => root.VisualState != "Loading", TimeSpan.FromSeconds(10));

            Console.WriteLine("state: " + root.VisualState);
            Theme theme = root as Theme;
            if (theme != null)
                Console.WriteLine("ThemeUri: " + theme.ThemeUri);
            foreach (KeyValuePair<object, object> resource in root.Resources)
            {
                Style style = (Style)resource.Value;
                Console.WriteLine("style " + resource.Key + " (" + style.TargetType.Name + "): "
                    + string.Join(", ", style.Setters.Select(s => s.Property + "=" + s.Value)));
            }
            for (object element = root; element is FrameworkElement; element = (element as ContentControl)?.Content)
            {
                object key = root.Resources.FirstOrDefault(r => r.Value == ((FrameworkElement)element).Style).Key;
                Console.WriteLine(element.GetType().Name + ": style " + (key ?? "none"));
            }
        }
    }
}
