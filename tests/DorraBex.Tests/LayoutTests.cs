using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.StandIn;
using Android.Views;
using com.synelix.dorrabex;
using Xunit;

namespace DorraBex.Tests
{
    // Every layout inflates on the stand-in and holds each id that the code looks up in it, of the kind the code casts it
    // to. What the code looks up is read from the source: a lookup belongs to the layout inflated last before it in its
    // file, or to the layouts handed to the file's class (an adapter's item layout), else to a layout the file names.
    public class LayoutTests
    {
        // the app's helpers that take a view and an id, and the kind they cast the view to (the others take any View)
        private static readonly Dictionary<string, string> HELPERS = new Dictionary<string, string>
        {
            ["InitSpinner"] = "Spinner", ["InitInlineSpinner"] = "Spinner", ["InitEditText"] = "EditText", ["UpdateErrorMarking"] = "EditText",
            ["InitSwitch"] = "Switch", ["SetValueForField"] = "TextView", ["SetValueForFieldYesNo"] = "TextView", ["CleanUpField"] = "TextView",
            ["ShowErrorForField"] = "TextView", ["SetValueForLed"] = "ImageView", ["InitRowBackgrounds"] = "ViewGroup", ["InitFocusWorkAround"] = "ViewGroup",
            ["ShowElement"] = "View", ["HideElement"] = "View", ["ToggleElementVisibility"] = "View", ["AddOnClickToElement"] = "View",
            ["UpdateOnlineIndicator"] = "View", ["ToggleVisibility"] = "View", ["FindViewById"] = "View", ["Replace"] = "ViewGroup",
        };

        // looked up by NavigationArrayAdapter only when it is given the one layout it names itself
        private const string GUARDED = "nav_root";

        /// <summary>
        /// This matches both spellings of the layout class, e.g. "Resource.Layout.main" and
        /// "R.Layout.main", and captures the name.
        /// </summary>
        private static readonly Regex LAYOUT = new Regex(@"\b(?:Resource|R)\.Layout\.(\w+)");

        [Fact]
        public void EveryLayoutHoldsTheIdsItsCodeLooksUpOfTheKindItExpects()
        {
            // The app project, reached five levels up from the test's build output. Moving either
            // directory breaks this path.
            string app = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../002_DorraBex"));
            Host.Reset();
            var inflater = LayoutInflater.From(Host.AppContext);
            // Each layout file is inflated through its Resource.Layout field. A file with no such
            // field makes GetField return null, and the test throws.
            var layouts = Directory.GetFiles(Path.Combine(app, "Resources/layout"), "*.xml").Select(Path.GetFileNameWithoutExtension)
                .ToDictionary(name => name, name => Views(inflater.Inflate((int)typeof(Resource.Layout).GetField(name).GetValue(null), null, false)).ToList());
            var sources = Directory.GetFiles(Path.Combine(app, "src"), "*.cs", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllText);
            // A class name declared in several files keeps the first file found.
            var classes = sources.SelectMany(s => Regex.Matches(s.Value, @"\bclass (\w+)").Select(m => (Class: m.Groups[1].Value, File: s.Key)))
                .GroupBy(c => c.Class).ToDictionary(g => g.Key, g => g.First().File);
            // a layout named in a constructor call of a class, or set in a subclass (the layout its base class inflates)
            var handedIn = sources.SelectMany(s => Regex.Matches(s.Value, @"new (?:\w+\.)*(\w+)\s*\([^;]*?\b(?:Resource|R)\.Layout\.(\w+)").Select(m => (m.Groups[1].Value, m.Groups[2].Value))
                    .Concat(from b in Regex.Matches(s.Value, @"\bclass \w+\s*:\s*(\w+)") from l in Regex.Matches(s.Value, @"=\s*(?:Resource|R)\.Layout\.(\w+)") select (b.Groups[1].Value, l.Groups[1].Value)))
                .Where(c => classes.ContainsKey(c.Item1)).ToLookup(c => classes[c.Item1], c => c.Item2);

            // Everything is collected so one run lists every missing id, not just the first.
            var missing = new List<string>();
            foreach (var (file, source) in sources)
            {
                // These are only the names that are real layout files, so other matches of the
                // pattern are dropped.
                var named = LAYOUT.Matches(source).Select(m => m.Groups[1].Value).Where(layouts.ContainsKey).Distinct().ToList();
                foreach (var (layout, id, kind) in Lookups(source).Distinct())
                {
                    // each layout of the list must hold it, or (for a file's own layouts when none was inflated yet) one of them
                    IEnumerable<string[]> inLayouts = layout == "" && handedIn[file].Any() && id != GUARDED ? handedIn[file].Distinct().Select(l => new[] { l })
                        : new[] { layout?.Length > 0 ? layout.Split('/') : named.Count > 0 ? named.ToArray() : layouts.Keys.ToArray() };
                    // A group is reported when none of its layouts has a view with that id whose
                    // class, or a base class, bears the kind's name.
                    foreach (string[] any in inLayouts.Where(any => !any.Any(l => layouts[l].Any(v => v.Id == IdOf(id) && KindOf(v).Contains(kind)))))
                    {
                        missing.Add($"{Path.GetFileName(file)}: {id} ({kind}) in {string.Join("/", any)}");
                    }
                }
            }
            Assert.True(missing.Count == 0, string.Join("\n", missing));
        }

        // (layout, id, kind) of each id that goes to FindViewById or to one of the helpers; layout: the one inflated or set
        // as content last before it (several joined by '/'), "" for a layout handed in, null before any
        private static IEnumerable<(string, string, string)> Lookups(string source)
        {
            string layout = null;
            // The layout is carried from statement to statement through the whole file, across
            // method bodies, in source order.
            foreach (string statement in Regex.Split(source, "[;{}]"))
            {
                // Menu inflates are skipped: they hold no views. An Inflate or SetContentView
                // naming no layout constant (a layout passed in a variable) leaves "", the mark of
                // a handed-in layout.
                if (Regex.IsMatch(statement, @"\b(Inflate|SetContentView)\s*\((?!\s*(Resource|R)\.Menu)"))
                {
                    layout = string.Join("/", LAYOUT.Matches(statement).Select(m => m.Groups[1].Value));
                }
                foreach (Match m in Regex.Matches(statement, @"\b(?:Resource|R)\.Id\.(\w+)"))
                {
                    string before = statement.Substring(0, m.Index);
                    // FindViewById<T>( right before the id gives T.
                    Match generic = Regex.Match(before, @"FindViewById\s*<\s*(\w+)\s*>\s*\(\s*$");
                    // (T)x.FindViewById( right before the id gives T.
                    Match cast = Regex.Match(before, @"\(\s*(\w+)\s*\)\s*[\w.]*FindViewById\s*\(\s*$");
                    // This takes the innermost call still open before the id. Its kind counts only
                    // if it is one of HELPERS.
                    Match helper = Regex.Match(before, @"(\w+)\s*\([^()]*$");
                    string kind = generic.Success ? generic.Groups[1].Value : cast.Success ? cast.Groups[1].Value
                        : helper.Success && HELPERS.TryGetValue(helper.Groups[1].Value, out string k) ? k : null;
                    // Ids passed anywhere else, e.g. compared with a view's Id, are not checked.
                    if (kind != null)
                    {
                        yield return (layout, m.Groups[1].Value, kind);
                    }
                }
            }
        }

        /// <summary>
        /// An id name with no generated constant makes GetField return null, and the test throws.
        /// </summary>
        private static int IdOf(string name) => (int)typeof(Resource.Id).GetField(name).GetValue(null);

        private static IEnumerable<string> KindOf(View view)
        {
            // The kind is matched by simple name against the class and every base class, so "View"
            // fits any view.
            for (Type t = view.GetType(); t != null; t = t.BaseType)
            {
                yield return t.Name;
            }
        }

        private static IEnumerable<View> Views(View view)
        {
            var group = view as ViewGroup;
            // Depth first, each view before its children. A view that is not a group yields only
            // itself.
            return Enumerable.Range(0, group?.ChildCount ?? 0).SelectMany(i => Views(group.GetChildAt(i))).Prepend(view);
        }
    }
}
