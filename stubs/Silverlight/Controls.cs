// Stand-in for Silverlight's controls (System.Windows.Controls and System.Windows): Control with its
// template read from Themes/generic.xaml, ContentControl, ButtonBase and Button, the visual state manager,
// the template attributes, and MessageBox, whose answer is set by whoever plays the user.
namespace System.Windows.Controls
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Controls.Primitives;
    using System.Xml.Linq;

    public class Control : FrameworkElement
    {
        internal static readonly XNamespace XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private readonly Dictionary<string, DependencyObject> parts = new Dictionary<string, DependencyObject>();
        private readonly HashSet<string> states = new HashSet<string>();

        /// <summary>
        /// Gets the visual state the control last went to.
        /// </summary>
        public string VisualState { get; private set; }

        protected object DefaultStyleKey { get; set; }

        /// <summary>
        /// Builds the ControlTemplate that Themes/generic.xaml, in the assembly of the DefaultStyleKey type, holds
        /// for that type: each x:Name'd Button becomes a template part, each VisualState a state to go to.
        /// </summary>
        public bool ApplyTemplate()
        {
            Type type = (Type)this.DefaultStyleKey;
            XDocument generic;
            using (Stream stream = type.Assembly.GetManifestResourceStream("Themes/generic.xaml"))
                generic = XDocument.Load(stream);
            XElement template = generic.Descendants().First(e =>
                e.Name.LocalName == "ControlTemplate" && ((string)e.Attribute("TargetType")).Split(':').Last() == type.Name);
            foreach (XElement element in template.Descendants())
            {
                string name = (string)element.Attribute(XamlNamespace + "Name");
                if (name != null && element.Name.LocalName == "Button")
                    this.parts[name] = new Button();
                else if (name != null && element.Name.LocalName == "VisualState")
                    this.states.Add(name);
            }
            this.OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        /// <summary>
        /// Finds the template part of that name; null when the template has none.
        /// </summary>
        public object FindName(string name)
        {
            DependencyObject part;
            return this.parts.TryGetValue(name, out part) ? part : null;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return this.FindName(childName) as DependencyObject;
        }

        internal bool GoToState(string stateName)
        {
            if (!this.states.Contains(stateName))
                return false;
            this.VisualState = stateName;
            return true;
        }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return this.content; }
            set
            {
                this.content = value;
                FrameworkElement element = value as FrameworkElement;
                if (element == null)
                    return;
                element.Parent = this;
                if (this.IsLoaded)
                    element.Load();
            }
        }

        internal override void Load()
        {
            base.Load();
            FrameworkElement element = this.content as FrameworkElement;
            if (element != null)
                element.Load();
        }
    }

    public class Button : ButtonBase
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// Plays the user's press of the button.
        /// </summary>
        public void Press()
        {
            if (this.Click != null)
                this.Click(this, new RoutedEventArgs());
        }
    }
}

namespace System.Windows
{
    using System.Windows.Controls;

    public static class VisualStateManager
    {
        /// <summary>
        /// Goes to the state when the control's applied template declares it.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            return control.GoToState(stateName);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }

        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string GroupName { get; set; }

        public string Name { get; set; }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    public static class MessageBox
    {
        /// <summary>
        /// Gets or sets the answer the user gives to every message box.
        /// </summary>
        public static MessageBoxResult Answer { get; set; } = MessageBoxResult.Cancel;

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return Answer;
        }
    }
}
