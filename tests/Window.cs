/*
 * Starts App with the package path as the AABLoc parameter, captures every evaluated script, and
 * hooks the page's DropWindowCallback so each call is logged as "name(arg,arg)". Run, Press and
 * Click clear that log, perform an action, process queued work with DoEvents, and return what was
 * logged. Tests share static Plugin state, so the assembly attribute turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Browser;
using System.Windows.Interop;
using AAB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AAB.Tests
{
    // Starts App through the plug-in stand-in as the browser page does, and keeps what the page receives.
    public class Window
    {
        /// <summary>
        /// Default config and data, taken from App's own XML.
        /// </summary>
        public static readonly string Config = App.XmlConfig, Data = App.XmlData;
        /// <summary>
        /// Four directories up from the test output, then into the built package, turned into a
        /// file URI.
        /// </summary>
        public static readonly string Package = new Uri(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../AABLoc/bin/AABLoc.xap"))).AbsoluteUri;
        public readonly List<string> Scripts = new List<string>();
        readonly List<string> calls = new List<string>();
        public Page Page;

        public Window(string package)
        {
            Plugin.Eval = Scripts.Add;
            Plugin.Start<App>(new Dictionary<string, string> { { "AABLoc", package } });
            // Waits for either outcome, with a limit of 10000: an evaluated script on the error
            // path, or the page registered as thePage.
            Plugin.WaitFor(() => Scripts.Count > 0 || Plugin.ScriptableObjects.ContainsKey("thePage"), 10000);
            object page;
            // With no registered page the start failed, and Page stays null.
            if (!Plugin.ScriptableObjects.TryGetValue("thePage", out page)) return;
            Page = (Page)page;
            // Arguments are joined with commas, so empty ones leave adjacent commas, as in
            // ItemSelected(,,q,-1).
            Page.DropWindowCallback = new ScriptObject((name, args) => { calls.Add(name + "(" + string.Join(",", args) + ")"); return null; });
        }

        public static Window Open(string config = null, string data = null, string query = "br", string market = "en-US", string direction = "Down")
        {
            Window w = new Window(Package);
            // A null config falls back to Config. "SearchBox" and "false" are passed unchanged for
            // every test.
            w.Run(() => w.Page.LoadConfig(config ?? Config, "SearchBox", "false", direction, market));
            // Data is always loaded with reset "yes".
            if (data != null) w.Run(() => w.Page.Load(data, query, "yes"));
            return w;
        }

        // The calls the page receives while the action and the work it queues run.
        public List<string> Run(Action action)
        {
            calls.Clear();
            action();
            Plugin.DoEvents();
            return calls.ToList();
        }

        public List<string> Press(params string[] keys) { return Run(() => { foreach (string key in keys) Page.KeyPress(key); }); }
        public List<string> Click(string shown) { return Run(() => Plugin.Click(Plugin.Look().First(l => l.Value == shown).Key)); }
        public List<string> Shown { get { return Plugin.Look().Select(l => l.Value).ToList(); } }
        /// <summary>
        /// Same formula and format as the SetHeight call the page sends: section panel height plus
        /// 42.
        /// </summary>
        public string Height { get { return "SetHeight(" + (Page.spSections.ActualHeight + 42) + ")"; } }
    }
}
