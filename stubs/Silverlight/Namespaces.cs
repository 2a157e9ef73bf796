// Stand-in for the Silverlight 2 plug-in runtime: the smaller namespaces, with only the types and members that AAB uses.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Interop;

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Media
{
    public class Transform
    {
        internal UIElement Element;
    }

    public class ScaleTransform : Transform
    {
        public double ScaleY { get; set; }
    }

    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}

// AAB's files import these two namespaces but use nothing in them; one type each makes them exist.
namespace System.Windows.Media.Animation
{
    public class Storyboard { }
}

namespace System.Windows.Ink
{
    public class StrokeCollection { }
}

namespace System.Windows.Documents
{
    public class Inline
    {
        public FontWeight FontWeight { get; set; }
    }

    public class Run : Inline
    {
        public string Text { get; set; }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; }
        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal readonly Queue<Action> Queue = new Queue<Action>();
        public void BeginInvoke(Action a) { lock (Queue) Queue.Enqueue(a); }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher dispatcher;
        public DispatcherSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
        public override void Post(SendOrPostCallback d, object state) { dispatcher.BeginInvoke(delegate { d(state); }); }
    }
}

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class ScriptableMemberAttribute : Attribute { }

    public class ScriptObject
    {
        readonly Func<string, object[], object> target;
        // The plug-in's part: the page hands in its script object as a function of member name and arguments.
        public ScriptObject(Func<string, object[], object> target) { this.target = target; }
        public object Invoke(string name, params object[] args) { return target(name, args); }
    }

    public class HtmlWindow
    {
        // Hands the script to the page, whose browser would run it.
        public object Eval(string code)
        {
            if (Plugin.Eval != null) Plugin.Eval(code);
            return null;
        }
    }

    public static class HtmlPage
    {
        static readonly HtmlWindow window = new HtmlWindow();
        public static HtmlWindow Window { get { return window; } }
        public static void RegisterScriptableObject(string scriptKey, object instance) { Plugin.ScriptableObjects[scriptKey] = instance; }
    }
}
