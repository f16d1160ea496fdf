// Stand-in for the phone: reads the screen of the Android stand-in (page, dialogs, menu, other apps) and plays touch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Tabs;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Phone
{
    public class Screen
    {
        private int _shownIntents;

        public static Activity Activity => Host.CurrentActivity;

        public string Title => (Activity as AppCompatActivity)?.SupportActionBar?.Title ?? Activity?.Title;

        // the page and the open dialogs, the shown menu items and what went to other apps since the last print
        public string Print()
        {
            var text = new StringBuilder();
            if (Activity == null)
            {
                return "(the app is closed)\n";
            }
            text.AppendLine($"== {Title} ==");
            PrintTree(Activity.Decor, text, "");
            string menu = string.Join(" ", ShownItems(Activity.OptionsMenu));
            if (menu.Length > 0)
            {
                text.AppendLine("menu: " + menu);
            }
            if (Host.ActionMode != null)
            {
                text.AppendLine($"selection {Host.ActionMode.Title}: " + string.Join(" ", ShownItems(Host.ActionMode.Menu)));
            }
            if (Host.ContextMenu != null)
            {
                text.AppendLine("context menu: " + string.Join(" ", ShownItems(Host.ContextMenu)));
            }
            foreach (Dialog dialog in Host.OpenDialogs)
            {
                text.AppendLine($"-- dialog: {dialog.Title} --");
                PrintTree(dialog.Decor, text, "  ");
            }
            for (; _shownIntents < Host.ExternalIntents.Count; _shownIntents++)
            {
                text.AppendLine(">> other app: " + Describe(Host.ExternalIntents[_shownIntents]));
            }
            return text.ToString();
        }

        // one command: tap <id> [n], hold <id> <n>, type <id> <text>, menu <id or title>, drawer [n], back, wait <seconds>, pinch <id> <factor>,
        // leave, return (the home button and back to the app), rotate (the activity is made again)
        public void Do(string command)
        {
            string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            int? n = words.Length > 2 && int.TryParse(words[2], out int i) ? i : null;
            if (Host.OpenDialogs.Count > 0 && (words[0] == "menu" || words[0] == "drawer"))
            {
                throw new ArgumentException("a dialog is open: tap its views or go back");
            }
            switch (words[0])
            {
                case "tap":
                    Tap(Find(words[1]), n);
                    break;
                case "hold":
                    ((AbsListView)Find(words[1])).PerformItemLongClick(n.Value);
                    break;
                case "type":
                    var edit = (TextView)Find(words[1]);
                    edit.RequestFocus();
                    // The whole text is set at once rather than typed key by key as a keyboard
                    // would.
                    edit.Text = words.Length > 2 ? words[2] : "";
                    edit.ClearFocus();
                    break;
                case "menu":
                    ChooseMenuItem(command.Trim().Substring(4).Trim());
                    break;
                case "drawer":
                    if (words.Length > 1)
                    {
                        var drawer = (DrawerLayout)Activity.FindViewById(IdOf("drawer_layout"));
                        // The drawer is opened through the home button rather than by a swipe from
                        // the screen edge.
                        if (!drawer.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start))
                        {
                            Host.ChooseMenuItem(Host.HomeId);
                        }
                        Host.RunUntilIdle();
                        Tap(Find("left_drawer_list"), int.Parse(words[1]));
                    }
                    else
                    {
                        Host.ChooseMenuItem(Host.HomeId);
                    }
                    break;
                case "back":
                    Host.Back();
                    break;
                case "pinch":
                    Host.Pinch(Find(words[1]), float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "wait":
                    // No real time passes: the host's clock jumps ahead, and the actions then due
                    // run at the next RunUntilIdle.
                    Host.AdvanceTime((long)(double.Parse(words[1]) * 1000));
                    break;
                case "leave":
                    Host.Leave();
                    break;
                case "return":
                    Host.Return();
                    break;
                case "rotate":
                    Activity.Recreate();
                    break;
                default:
                    throw new ArgumentException("unknown command: " + words[0]);
            }
        }

        // the shown view with that id name: in the topmost dialog while one is open (the page beneath takes no touch), else on the page
        public View Find(string idName)
        {
            View root = Host.OpenDialogs.Count > 0 ? Host.OpenDialogs[^1].Decor : Activity.Decor;
            return FindShown(root, IdOf(idName)) ?? throw new ArgumentException("no such view on the screen: " + idName);
        }

        public static int IdOf(string idName)
        {
            if (idName.StartsWith("0x"))
            {
                return Convert.ToInt32(idName, 16);
            }
            int id = Activity.Resources.GetIdentifier(idName, "id", Activity.PackageName);
            id = id != 0 ? id : Activity.Resources.GetIdentifier(idName, "id", "android");
            return id != 0 ? id : throw new ArgumentException("no such id: " + idName);
        }

        private static View FindShown(View view, int id)
        {
            // Only the visibility of the view and its ancestors is checked, so a view that is
            // scrolled off or covered still counts as shown, unlike on a phone's screen.
            if (view.Visibility != ViewStates.Visible)
            {
                return null;
            }
            if (view.Id == id)
            {
                return view;
            }
            var group = view as ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                View found = FindShown(group.GetChildAt(i), id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// A tap goes straight to the widget's selection or click method, not through touch events
        /// at screen coordinates as on a phone; a number picks the tab, the spinner entry or the
        /// list item.
        /// </summary>
        private static void Tap(View view, int? n)
        {
            switch (view)
            {
                case TabLayout tabs when n != null:
                    tabs.GetTabAt(n.Value).Select();
                    break;
                case Spinner spinner when n != null:
                    spinner.SetSelection(n.Value);
                    break;
                case AdapterView list when n != null:
                    list.PerformItemClick(list.ItemViews[n.Value], n.Value, n.Value);
                    break;
                default:
                    view.PerformClick();
                    break;
            }
        }

        // a shown item of the context menu, the selection, the options menu or a shown toolbar, by its id name or its title
        private void ChooseMenuItem(string nameOrTitle)
        {
            var menus = new[] { Host.ContextMenu, Host.ActionMode?.Menu, Activity.OptionsMenu }
                .Concat(Views(Activity.Decor).OfType<Toolbar>().Where(t => t.IsShown).Select(t => t.Menu));
            foreach (IMenu menu in menus.Where(m => m != null))
            {
                IMenuItem item = Items(menu).FirstOrDefault(i => i.IsVisible && (NameOf(i.ItemId) == nameOrTitle || i.Title == nameOrTitle));
                if (item != null)
                {
                    if (!item.IsEnabled)
                    {
                        throw new ArgumentException("the menu item is disabled: " + nameOrTitle);
                    }
                    menu.PerformIdentifierAction(item.ItemId, MenuPerformFlags.None);
                    return;
                }
            }
            throw new ArgumentException("no such menu item shown: " + nameOrTitle);
        }

        private static IEnumerable<View> Views(View view)
        {
            yield return view;
            var group = view as ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                foreach (View child in Views(group.GetChildAt(i)))
                {
                    yield return child;
                }
            }
        }

        private static IEnumerable<IMenuItem> Items(IMenu menu) => Enumerable.Range(0, menu?.Size() ?? 0).Select(menu.GetItem);

        // each shown item: its id name (none for an item without id) and title, its icon where one is set, and whether it is disabled
        private static IEnumerable<string> ShownItems(IMenu menu)
        {
            return Items(menu).Where(item => item.IsVisible).Select(item =>
                (item.ItemId == 0 ? "" : NameOf(item.ItemId) + " ") + $"\"{item.Title}\""
                + (item.Icon is Android.Graphics.Drawables.Drawable icon ? $" [{NameOf(icon.ResourceId)}]" : "")
                + (item.IsEnabled ? "" : " (disabled)"));
        }

        private static string NameOf(int id)
        {
            try
            {
                return Activity.Resources.GetResourceEntryName(id);
            }
            catch (Exception)
            {
                return "0x" + id.ToString("x");
            }
        }

        private static void PrintTree(View view, StringBuilder text, string indent)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            string name = view.Id == -1 ? null : NameOf(view.Id);
            string line = Describe(view);
            if (line != null && (name != null || view is TextView { Text.Length: > 0 }))
            {
                text.AppendLine($"{indent}{name ?? "-"} {view.Kind}{line}{Dimmed(view)}".Replace("\n", "\n" + indent + "    "));
            }
            if (view is AdapterView list && !(view is Spinner))
            {
                IReadOnlyList<View> items = list.ItemViews;
                for (int i = 0; i < items.Count; i++)
                {
                    string check = list is AbsListView abs && abs.IsItemChecked(i) ? "[x] " : "";
                    text.AppendLine($"{indent}  {i}. {check}{string.Join(" | ", Texts(items[i]))}");
                }
            }
            else if (view is ViewGroup group && !(view is TabLayout || view is Spinner))
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    PrintTree(group.GetChildAt(i), text, indent);
                }
            }
        }

        // what the phone shows of a view after its id and kind, or null for a plain container
        private static string Describe(View view)
        {
            switch (view)
            {
                case CompoundButton button:
                    return $": \"{button.Text}\" [{(button.Checked ? "on" : "off")}]";
                case TextView textView:
                    return textView.Text.Length == 0 && !string.IsNullOrEmpty(textView.Hint) ? $": hint \"{textView.Hint}\"" : $": \"{textView.Text}\"";
                case Spinner spinner:
                    var entries = spinner.ItemViews.Select((v, i) => $"{i} {string.Join(" ", Texts(v))}");
                    return $": {(spinner.Prompt != null ? $"\"{spinner.Prompt}\" " : "")}{spinner.SelectedItemPosition} ({string.Join(", ", entries)})";
                case TabLayout tabs:
                    // At most the first 20 tabs are listed, even when the layout holds more.
                    var tabTexts = Enumerable.Range(0, 20).Select(tabs.GetTabAt).TakeWhile(t => t != null)
                        .Select((t, i) => $"{i}{(t.IsSelected ? "*" : "")} {t.Text}");
                    return ": " + string.Join(", ", tabTexts);
                case Toolbar toolbar:
                    return ShownItems(toolbar.Menu).Any() ? ": " + string.Join(" ", ShownItems(toolbar.Menu)) : "";
                case WebView webView:
                    return ": " + webView.Url;
                case ImageView { Bitmap: Android.Graphics.Bitmap bm } image:
                    var m = new float[9];
                    image.ImageMatrix.GetValues(m);
                    return $": bitmap {bm.Width}x{bm.Height} shown {bm.Width * m[0]:0}x{bm.Height * m[4]:0}";
                case ImageView image:
                    return image.Drawable is Android.Graphics.Drawables.Drawable d && d.ResourceId != 0 ? ": " + NameOf(d.ResourceId) : "";
                case AdapterView:
                    return ":";
                case ViewGroup:
                    return view.Clickable ? "" : null;
                default:
                    return "";
            }
        }

        private static IEnumerable<string> Texts(View view)
        {
            return Views(view).Where(v => v.IsShown || v.Visibility == ViewStates.Visible).OfType<TextView>()
                .Where(t => !string.IsNullOrEmpty(t.Text))
                .Select(t => (t is CompoundButton c ? $"{t.Text} [{(c.Checked ? "on" : "off")}]" : t.Text) + Dimmed(t));
        }

        // a view that the code dims (alpha below 1, itself or a parent) is shown dimmed
        private static string Dimmed(View view)
        {
            for (View v = view; v != null; v = v.Parent as View)
            {
                if (v.Alpha < 1)
                {
                    return " (dimmed)";
                }
            }
            return "";
        }

        private static string Describe(Intent intent)
        {
            Intent inner = intent.Extras.Get(Intent.ExtraIntent) as Intent;
            var text = new StringBuilder(intent.Action);
            foreach (Intent i in inner == null ? new[] { intent } : new[] { intent, inner })
            {
                if (i != intent)
                {
                    text.Append(" -> " + i.Action);
                }
                if (i.Type != null)
                {
                    text.Append(" " + i.Type);
                }
                if (i.Data != null)
                {
                    text.Append(" " + (Host.FilePathOf(i.Data) ?? i.Data.ToString()));
                }
                if (i.Extras.Get(Intent.ExtraEmail) is string[] recipients)
                {
                    text.Append(" to " + string.Join(", ", recipients));
                }
                if (i.GetStringExtra(Intent.ExtraSubject) is string subject)
                {
                    text.Append($" subject \"{subject}\"");
                }
                if (i.Extras.Get(Intent.ExtraStream) is Android.Net.Uri stream)
                {
                    text.Append(" file " + (Host.FilePathOf(stream) ?? stream.ToString()));
                }
                if (i.GetStringExtra(Intent.ExtraText) is string body)
                {
                    text.Append("\n" + body);
                }
            }
            return text.ToString();
        }
    }
}
