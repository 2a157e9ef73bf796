// Stand-in for the Silverlight 2 plug-in runtime, System.Windows.Controls: only the types and members that AAB uses.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        /// <summary>
        /// Takes an element that already has a parent without complaint, unlike Silverlight, which
        /// throws.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class Control : FrameworkElement
    {
        internal string State;
    }

    public class UserControl : Control
    {
        UIElement content;
        public UIElement Content
        {
            get { return content; }
            set { content = value; value.Parent = this; }
        }
        internal override IEnumerable<FrameworkElement> Kids { get { return new[] { content }.OfType<FrameworkElement>(); } }
    }

    public class ContentControl : Control
    {
        object content;
        public object Content
        {
            get { return content; }
            set { content = value; if (value is UIElement) ((UIElement)value).Parent = this; }
        }
        internal override IEnumerable<FrameworkElement> Kids { get { return new[] { content }.OfType<FrameworkElement>(); } }
        internal override double Measure() { return content is string ? LineHeight : base.Measure(); }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        /// <summary>
        /// Raises Click on any release, with no press first and no enabled check, unlike
        /// Silverlight, which clicks only after a press on the button.
        /// </summary>
        internal override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (Click != null) Click(this, new RoutedEventArgs());
        }
        internal override string Shown { get { return Name + (Content is string ? ": " + Content : ""); } }
    }

    public class HyperlinkButton : ButtonBase { }

    public class Border : FrameworkElement
    {
        UIElement child;
        public UIElement Child
        {
            get { return child; }
            set { child = value; value.Parent = this; }
        }
        internal override IEnumerable<FrameworkElement> Kids { get { return new[] { child }.OfType<FrameworkElement>(); } }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        internal override IEnumerable<FrameworkElement> Kids { get { return Children.OfType<FrameworkElement>(); } }
    }

    public class StackPanel : Panel
    {
        /// <summary>
        /// Always stacks vertically: with no Orientation property here, that attribute is skipped,
        /// unlike Silverlight's horizontal option.
        /// </summary>
        internal override double Measure() { return Kids.Sum(k => k.Arrange()); }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }
        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }
        public static void SetRow(UIElement element, int value) { element.Row = value; }
        public static void SetColumn(UIElement element, int value) { element.Column = value; }

        // Rows stack; the children of one row (any column) take the height of the tallest.
        internal override double Measure()
        {
            // Row and column definitions are ignored, so fixed and star row heights count for
            // nothing, unlike Silverlight.
            return Kids.Select(k => new { k.Row, Height = k.Arrange() }).ToList().GroupBy(k => k.Row).Sum(r => r.Max(k => k.Height));
        }
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock() { Inlines = new List<Inline>(); }
        public List<Inline> Inlines { get; private set; }
        public string Text
        {
            get { return string.Concat(Inlines.OfType<Run>().Select(r => r.Text)); }
            set { Inlines.Clear(); Inlines.Add(new Run { Text = value }); }
        }
        internal override double Measure() { return Text.Length > 0 ? LineHeight : 0; }
        internal override string Shown
        {
            get { return Text.Length == 0 ? null : string.Concat(Inlines.OfType<Run>().Select(r => r.FontWeight == FontWeight.Bold ? "*" + r.Text + "*" : r.Text)); }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        internal override string Shown { get { return Source is BitmapImage ? "image " + ((BitmapImage)Source).UriSource : null; } }
    }
}
