// Stand-in for the browser page that hosts the AAB drop-down window. It serves AABLoc.xap on 127.0.0.1
// (python3's http.server) unless a package address is given, starts App through the plug-in stand-in,
// hands thePage a DropWindowCallback that prints each call, then runs the page's script from standard input:
//   <ScriptableMember> arg...   calls thePage's member by name (@file reads an argument from a file)
//   look                        prints the visible texts, numbered
//   click N                     clicks element N of the look
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Browser;
using System.Windows.Interop;

class Program
{
    static int Main(string[] args)
    {
        string package = args.FirstOrDefault();
        Process server = null;
        if (package == null)
        {
            string dir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../AABLoc/bin"));
            server = Process.Start(new ProcessStartInfo("python3", "-u -m http.server 0 --bind 127.0.0.1 --directory " + dir) { RedirectStandardOutput = true, RedirectStandardError = true });
            package = "http://127.0.0.1:" + Regex.Match(server.StandardOutput.ReadLine(), @"port (\d+)").Groups[1].Value + "/AABLoc.xap";
        }
        try
        {
            bool failed = false;
            Plugin.Eval = code => { failed = true; Console.WriteLine("Eval: " + code); };
            Plugin.Start<AAB.App>(new Dictionary<string, string> { { "AABLoc", package } });
            if (!Plugin.WaitFor(() => failed || Plugin.ScriptableObjects.ContainsKey("thePage"), 30000) || failed)
            {
                Console.WriteLine("no page");
                return 1;
            }
            object page = Plugin.ScriptableObjects["thePage"];
            page.GetType().GetProperty("DropWindowCallback").SetValue(page, new ScriptObject((name, a) =>
            {
                Console.WriteLine(name + "(" + string.Join(", ", a) + ")");
                return null;
            }));
            Console.WriteLine("thePage is ready");
            for (string line; (line = Console.ReadLine()) != null; )
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    if (words[0] == "look")
                    {
                        var look = Plugin.Look();
                        for (int i = 0; i < look.Count; i++) Console.WriteLine(i + " " + look[i].Value);
                    }
                    else if (words[0] == "click")
                        Plugin.Click(Plugin.Look()[int.Parse(words[1])].Key);
                    else
                    {
                        MethodInfo member = page.GetType().GetMethod(words[0]);
                        if (member == null || !member.IsDefined(typeof(ScriptableMemberAttribute))) throw new MissingMethodException("thePage has no scriptable member " + words[0]);
                        object result = member.Invoke(page, words.Skip(1).Select(w => w.StartsWith("@") ? File.ReadAllText(w.Substring(1)) : w).ToArray());
                        Plugin.DoEvents();
                        if (result != null) Console.WriteLine(words[0] + " returned " + result);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
            return 0;
        }
        finally
        {
            if (server != null) server.Kill();
        }
    }
}
