/*
 * An attached string property that applies a theme style. When it is set, the element waits for
 * its next Loaded event, finds the nearest ThmxTheme among its logical Parent ancestors, and
 * assigns the resource stored under the key as its Style.
 */
using System.Windows;
using System.Windows.Controls;

namespace ALNOFEN.Silverlight.Thmx2Theme.Controls.Extensions
{
	public static class ThmxStyle
	{
		public static readonly DependencyProperty StyleKeyProperty =
		DependencyProperty.RegisterAttached("StyleKey", typeof(string), typeof(ThmxStyle), new PropertyMetadata(null, OnStyleKeyPropertyChanged));

		public static string GetStyleKey(DependencyObject obj)
		{
			return obj.GetValue(StyleKeyProperty) as string;
		}

		public static void SetStyleKey(DependencyObject obj, string value)
		{
			obj.SetValue(StyleKeyProperty, value);
		}

		private static void OnStyleKeyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			FrameworkElement el = (FrameworkElement)sender;
			RoutedEventHandler handler = null;
			// The handler detaches itself, so it runs once, on the next Loaded, and reads the key
			// that is current at that moment.
			handler = (s, e) =>
			{
				el.Loaded -= handler;
				ThmxTheme theme = GetTheme(el);
				if (theme == null)
					return;

				string styleKey = GetStyleKey(el);
				// If the key is absent, the Style is left unchanged. A resource that is not a
				// Style sets it to null.
				if (theme.Resources.Contains(styleKey))
				{
					el.Style = theme.Resources[styleKey] as Style;
				}
			};
			el.Loaded += handler;
		}

		private static ThmxTheme GetTheme(FrameworkElement element)
		{
			var parent = element.Parent as FrameworkElement;
			while (parent != null && !(parent is ThmxTheme))
			{
				parent = parent.Parent as FrameworkElement;
			}
			return parent as ThmxTheme;
		}
	}
}
