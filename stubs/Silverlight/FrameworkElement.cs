// Stand-in for Silverlight's element tree (System.Windows): FrameworkElement with its Parent, Loaded, Style
// and Resources, and the keyed styles those resources hold.
namespace System.Windows
{
    using System.Collections.Generic;

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class FrameworkElement : DependencyObject
    {
        public event RoutedEventHandler Loaded;

        /// <summary>
        /// Gets the element that holds this one; set when it becomes a ContentControl's Content.
        /// </summary>
        public DependencyObject Parent { get; internal set; }

        public Style Style { get; set; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        internal bool IsLoaded { get; private set; }

        /// <summary>
        /// Loads this element and what it holds: Loaded is raised through the dispatcher.
        /// </summary>
        internal virtual void Load()
        {
            this.IsLoaded = true;
            this.Dispatcher.BeginInvoke(() =>
            {
                if (this.Loaded != null)
                    this.Loaded(this, new RoutedEventArgs());
            });
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public bool Contains(object key)
        {
            return this.ContainsKey(key);
        }
    }

    public class Style
    {
        public Type TargetType { get; set; }

        public List<Setter> Setters { get; } = new List<Setter>();
    }

    public class Setter
    {
        /// <summary>
        /// Gets or sets the name of the property this setter sets.
        /// </summary>
        public string Property { get; set; }

        public string Value { get; set; }
    }
}
