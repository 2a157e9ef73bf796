// Stand-in for the Silverlight 2 plug-in: its host types, and the plug-in's own part that the hosting page
// uses: start the application, run the dispatcher and layout, deliver a click, show what is visible, and
// give the page the scriptable objects and the scripts to run.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost() { Content = new Content(); }
        public Content Content { get; private set; }
    }

    public class Content
    {
        public double ActualWidth { get; internal set; }
    }

    public static class Plugin
    {
        public static readonly Dictionary<string, object> ScriptableObjects = new Dictionary<string, object>();
        public static Action<string> Eval;

        // Creates the application on a new dispatcher and raises Startup with the init params.
        public static void Start<T>(IDictionary<string, string> initParams) where T : Application, new()
        {
            Deployment.Current = new Deployment { Dispatcher = new Dispatcher() };
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Deployment.Current.Dispatcher));
            ScriptableObjects.Clear();
            Application application = new T();
            Deployment.Current.Dispatcher.BeginInvoke(delegate { application.OnStartup(new StartupEventArgs { InitParams = initParams }); });
            DoEvents();
        }

        // Runs the queued work, then the layout pass, until nothing is left; an exception in queued work goes
        // to Application.UnhandledException.
        public static void DoEvents()
        {
            Queue<Action> queue = Deployment.Current.Dispatcher.Queue;
            while (true)
            {
                Action work = null;
                lock (queue) if (queue.Count > 0) work = queue.Dequeue();
                if (work == null)
                {
                    FrameworkElement root = Application.Current.RootVisual as FrameworkElement;
                    if (root != null) root.Arrange();
                    lock (queue) if (queue.Count == 0) return;
                    continue;
                }
                try { work(); }
                catch (Exception e) { if (!Application.Current.OnUnhandledException(e)) throw; }
            }
        }

        public static bool WaitFor(Func<bool> done, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            for (DoEvents(); !done(); DoEvents())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        // A mouse click: MouseLeftButtonUp bubbles from the element up until a button handles it.
        public static void Click(UIElement element)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                MouseButtonEventArgs e = new MouseButtonEventArgs();
                for (UIElement target = element; target != null && !e.Handled; target = target.Parent) target.OnMouseLeftButtonUp(e);
            });
            DoEvents();
        }

        // What the plug-in shows, in tree order: each visible text (bold runs between asterisks), button and picture.
        public static List<KeyValuePair<FrameworkElement, string>> Look()
        {
            List<KeyValuePair<FrameworkElement, string>> seen = new List<KeyValuePair<FrameworkElement, string>>();
            Look(Application.Current.RootVisual as FrameworkElement, seen);
            return seen;
        }

        static void Look(FrameworkElement element, List<KeyValuePair<FrameworkElement, string>> seen)
        {
            if (element == null || element.Visibility == Visibility.Collapsed) return;
            if (element.Shown != null) seen.Add(new KeyValuePair<FrameworkElement, string>(element, element.Shown));
            foreach (FrameworkElement kid in element.Kids) Look(kid, seen);
        }
    }
}
