// Stand-in for the Silverlight 2 plug-in runtime, System.Windows: only the types and members that AAB uses.
// It does not draw; its plain layout pass (FrameworkElement.Arrange) gives heights and raises SizeChanged.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum GridUnitType { Auto, Pixel, Star }
    public enum FontWeight { Normal, Bold }

    public static class FontWeights
    {
        public static FontWeight Bold { get { return FontWeight.Bold; } }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class SizeChangedEventArgs : RoutedEventArgs { public Size NewSize { get; internal set; } }
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
    public class StartupEventArgs : EventArgs { public IDictionary<string, string> InitParams { get; internal set; } }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; internal set; }
        public Dispatcher Dispatcher { get; internal set; }
    }

    public class Application
    {
        static ConditionalWeakTable<Stream, byte[]> packages = new ConditionalWeakTable<Stream, byte[]>();

        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
        }
        public static Application Current { get; private set; }
        public SilverlightHost Host { get; private set; }
        public UIElement RootVisual { get; set; }
        public event EventHandler<StartupEventArgs> Startup;
        // The stand-in never shuts the application down, so Exit is never raised.
#pragma warning disable CS0067
        public event EventHandler Exit;
#pragma warning restore CS0067
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void OnStartup(StartupEventArgs e) { if (Startup != null) Startup(this, e); }
        internal bool OnUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
            if (UnhandledException != null) UnhandledException(this, e);
            return e.Handled;
        }

        // Reads a part of a zip package; null when the package has no such part. A download stream may not
        // seek, so each package stream is read once and kept.
        public static StreamResourceInfo GetResourceStream(StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource)
        {
            byte[] package = packages.GetValue(zipPackageStreamResourceInfo.Stream, s => { MemoryStream m = new MemoryStream(); s.CopyTo(m); return m.ToArray(); });
            ZipArchiveEntry entry = new ZipArchive(new MemoryStream(package)).GetEntry(uriResource.OriginalString);
            if (entry == null) return null;
            MemoryStream part = new MemoryStream();
            using (Stream s = entry.Open()) s.CopyTo(part);
            part.Position = 0;
            return new StreamResourceInfo(part, null);
        }

        // Loads "/Assembly;component/File.xaml", embedded by the markup compile, into the component.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.IndexOf(";component/") + 11);
            FrameworkElement element = component as FrameworkElement;
            using (Stream s = component.GetType().Assembly.GetManifestResourceStream(path))
                Xaml.Load(component, XElement.Load(s), element != null ? element.names : new Dictionary<string, object>());
        }
    }

    // Loads parts of a package; the parts that one AssemblyPart loads share a load context, in which the
    // runtime finds the satellites that a ResourceManager asks for.
    public class AssemblyPart
    {
        class PartContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                return Assemblies.FirstOrDefault(a => a.GetName().Name == name.Name && a.GetName().CultureName == (name.CultureName ?? ""));
            }
        }
        PartContext context = new PartContext();

        public Assembly Load(Stream assemblyStream) { return context.LoadFromStream(assemblyStream); }
    }

    public class UIElement
    {
        internal UIElement Parent;
        internal int Row, Column;
        public Visibility Visibility { get; set; }
        Transform renderTransform;
        // As in the plug-in, a transform serves one element at a time.
        public Transform RenderTransform
        {
            get { return renderTransform; }
            set
            {
                if (value != null && value.Element != null && value.Element != this) throw new ArgumentException("Value does not fall within the expected range.");
                if (renderTransform != null) renderTransform.Element = null;
                renderTransform = value;
                if (value != null) value.Element = this;
            }
        }
        public event MouseButtonEventHandler MouseLeftButtonUp;

        internal virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, e); }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// Every non-empty text counts as this one fixed line height whatever its font or length,
        /// unlike Silverlight, which measures and wraps the text.
        /// </summary>
        internal const double LineHeight = 16;
        internal Dictionary<string, object> names = new Dictionary<string, object>();
        internal List<VisualStateGroup> StateGroups = new List<VisualStateGroup>();

        public FrameworkElement()
        {
            Height = double.NaN;
            MaxHeight = double.PositiveInfinity;
        }
        public string Name { get; set; }
        public double Height { get; set; }
        public double MaxHeight { get; set; }
        public double ActualHeight { get; private set; }
        public Thickness Margin { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public event SizeChangedEventHandler SizeChanged;

        public object FindName(string name)
        {
            object found;
            names.TryGetValue(name, out found);
            return found;
        }

        internal virtual IEnumerable<FrameworkElement> Kids { get { return Enumerable.Empty<FrameworkElement>(); } }
        internal virtual string Shown { get { return null; } }
        internal virtual double Measure() { return Kids.Select(k => k.Arrange()).DefaultIfEmpty().Max(); }

        // The plain layout pass: an explicit Height, else what the content measures, at most MaxHeight; a
        // collapsed element is 0. Returns the height taken in the parent, margins included.
        internal double Arrange()
        {
            double height = 0;
            if (Visibility == Visibility.Visible)
            {
                height = Measure();
                height = Math.Min(double.IsNaN(Height) ? height : Height, MaxHeight);
            }
            if (height != ActualHeight)
            {
                ActualHeight = height;
                // NewSize always has width 0, unlike Silverlight, which reports the laid-out width
                // as well as the height.
                SizeChangedEventArgs e = new SizeChangedEventArgs { NewSize = new Size(0, height) };
                Deployment.Current.Dispatcher.BeginInvoke(delegate { if (SizeChanged != null) SizeChanged(this, e); });
            }
            return Visibility == Visibility.Visible ? height + Margin.Top + Margin.Bottom : 0;
        }
    }

    public class VisualState
    {
        public string Name { get; set; }
    }

    public class VisualStateGroup
    {
        public VisualStateGroup() { States = new List<VisualState>(); }
        public string Name { get; set; }
        public List<VisualState> States { get; private set; }
    }

    // Remembers the state a control went to; storyboards are not played. A control whose content defines
    // state groups only goes to a state that they hold.
    public static class VisualStateManager
    {
        public static List<VisualStateGroup> GetVisualStateGroups(FrameworkElement element) { return element.StateGroups; }

        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            List<VisualStateGroup> groups = control.Kids.SelectMany(k => k.StateGroups).ToList();
            // Without any groups it still records the state and returns true, unlike Silverlight,
            // which returns false when no group holds the state.
            if (groups.Count > 0 && !groups.Any(g => g.States.Any(s => s.Name == stateName))) return false;
            control.State = stateName;
            return true;
        }
    }

    // Builds the element tree of a XAML file: elements, attributes (attached ones as Owner.SetX), property
    // elements, content. What the stand-in has no member for only draws, and is skipped.
    static class Xaml
    {
        internal static void Load(object target, XElement element, Dictionary<string, object> names)
        {
            foreach (XAttribute a in element.Attributes())
            {
                if (a.IsNamespaceDeclaration || a.Name.LocalName == "Class") continue;
                if (a.Name.LocalName == "Name") names[a.Value] = target;
                Set(target, a.Name.LocalName, a.Value);
            }
            foreach (XElement child in element.Elements())
            {
                string[] name = child.Name.LocalName.Split('.');
                if (name.Length == 1)
                {
                    Add(target, Create(child, names));
                    continue;
                }
                PropertyInfo property = target.GetType().GetProperty(name[1]);
                MethodInfo get = FindType(name[0]).GetMethod("Get" + name[1]);
                // Only properties whose value is a list get filled, so a property element holding
                // one object, such as a RenderTransform, is skipped, unlike Silverlight, which
                // sets it.
                IList list = (property != null ? property.GetValue(target) : get != null ? get.Invoke(null, new[] { target }) : null) as IList;
                if (list != null)
                    foreach (XElement item in child.Elements()) list.Add(Create(item, names));
            }
        }

        /// <summary>
        /// Looks only among the stub's own public types, by simple name and regardless of XML
        /// namespace. A name it lacks makes First throw, unlike Silverlight, which also resolves a
        /// namespace to the application's own assemblies.
        /// </summary>
        static Type FindType(string name) { return typeof(Xaml).Assembly.GetTypes().First(t => t.IsPublic && t.Name == name); }

        static object Create(XElement element, Dictionary<string, object> names)
        {
            object created = Activator.CreateInstance(FindType(element.Name.LocalName));
            Load(created, element, names);
            return created;
        }

        static void Set(object target, string name, string value)
        {
            string[] parts = name.Split('.');
            if (parts.Length == 2)
            {
                MethodInfo set = FindType(parts[0]).GetMethod("Set" + parts[1]);
                if (set != null) set.Invoke(null, new[] { target, Convert(value, set.GetParameters()[1].ParameterType) });
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property != null && property.CanWrite) property.SetValue(target, Convert(value, property.PropertyType));
        }

        static object Convert(string value, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(int)) return int.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(double)) return value == "Auto" ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(GridLength))
            {
                if (value == "Auto") return new GridLength(1, GridUnitType.Auto);
                if (!value.EndsWith("*")) return new GridLength(double.Parse(value, CultureInfo.InvariantCulture), GridUnitType.Pixel);
                return new GridLength(value == "*" ? 1 : double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            if (type == typeof(Thickness))
            {
                double[] d = value.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                return d.Length == 1 ? new Thickness(d[0], d[0], d[0], d[0]) : new Thickness(d[0], d[1], d[2], d[3]);
            }
            // Any other type gets the raw text, so a markup extension such as {StaticResource} is
            // not resolved, unlike Silverlight. On a property of another type, SetValue then
            // throws.
            return value;
        }

        static void Add(object parent, object child)
        {
            if (parent is Panel) ((Panel)parent).Children.Add((UIElement)child);
            else if (parent is Border) ((Border)parent).Child = (UIElement)child;
            else if (parent is ContentControl) ((ContentControl)parent).Content = child;
            else if (parent is UserControl) ((UserControl)parent).Content = (UIElement)child;
            else if (parent is VisualStateGroup) ((VisualStateGroup)parent).States.Add((VisualState)child);
        }
    }
}
