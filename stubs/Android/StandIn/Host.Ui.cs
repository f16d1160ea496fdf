// Stand-in for the Android host: starting activities, the activity stack, open dialogs, menus and back, for the phone and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.StandIn
{
    public static partial class Host
    {
        // android.R.id.home: the action bar's home / drawer button
        public const int HomeId = 0x0102002c;

        private static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        private static readonly List<Activity> _activities = new List<Activity>();
        private static readonly List<Dialog> _dialogs = new List<Dialog>();

        public static Activity CurrentActivity => _activities.LastOrDefault();

        // shown and not hidden, topmost last
        public static IReadOnlyList<Dialog> OpenDialogs => _dialogs.Where(d => !d.Hidden).ToList();

        // the running action mode (a list's multi-choice mode) and an open context menu, or null
        public static ActionMode ActionMode { get; internal set; }
        public static IMenu ContextMenu { get; internal set; }

        // the MAIN/LAUNCHER activity of AndroidManifest.xml, or the intent's component
        public static Activity Start(Intent intent = null)
        {
            string name = intent?.Component?.ClassName;
            if (intent?.ComponentType == null && name == null)
            {
                XDocument manifest = Manifest ?? throw new FileNotFoundException("AndroidManifest.xml not found in " + AppDir);
                name = (string)manifest.Descendants("activity")
                    .FirstOrDefault(a => a.Descendants("action").Any(x => (string)x.Attribute(A + "name") == "android.intent.action.MAIN")
                        && a.Descendants("category").Any(x => (string)x.Attribute(A + "name") == "android.intent.category.LAUNCHER"))
                    ?.Attribute(A + "name") ?? throw new InvalidOperationException("No MAIN/LAUNCHER activity in the manifest");
                intent ??= new Intent("android.intent.action.MAIN");
            }
            return LaunchActivity(intent, name);
        }

        public static Activity LaunchActivity(Intent intent) => LaunchActivity(intent, intent.Component?.ClassName);

        private static Activity LaunchActivity(Intent intent, string name)
        {
            if (name != null && name.StartsWith("."))
            {
                name = PackageName + name;
            }
            Type type = intent.ComponentType ?? FindType(name) ?? throw new TypeLoadException("Activity class not found: " + name);
            intent.Component ??= new ComponentName(PackageName, type.FullName);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Activity previous = CurrentActivity;
            previous?.MoveTo(2);
            _activities.Add(activity);
            Bring(activity);
            previous?.MoveTo(1);
            return activity;
        }

        private static void Bring(Activity activity)
        {
            activity.AttachBaseContextInternal(AppContext);
            activity.MoveTo(3);
            activity.CreateOptionsMenu();
        }

        // back: closes a context menu, else cancels the top dialog (if it may be), else ends the action mode, else goes to the activity
        public static void Back()
        {
            if (ContextMenu != null)
            {
                ContextMenu = null;
            }
            else if (OpenDialogs.Count > 0)
            {
                OpenDialogs[^1].OnBackPressed();
            }
            else if (ActionMode != null)
            {
                ActionMode.Finish();
            }
            else
            {
                CurrentActivity?.OnBackPressed();
            }
        }

        // two fingers on the view move apart (factor > 1) or together (factor < 1): a pinch on the touch screen
        public static void Pinch(View view, float factor)
        {
            const float x = 540, y = 960, d = 100;
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x - d, y));
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Pointer1Down, x - d, y, x + d, y));
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, x - d * factor, y, x + d * factor, y));
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Pointer1Up, x - d * factor, y, x + d * factor, y));
            view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x - d * factor, y));
        }

        // chooses a shown, enabled item of the current activity's options menu, or HomeId when the action bar shows its home button;
        // false when there is no such item to choose
        public static bool ChooseMenuItem(int itemId)
        {
            Activity activity = CurrentActivity;
            if (activity == null)
            {
                return false;
            }
            if (itemId == HomeId)
            {
                if (activity.HomeShown)
                {
                    activity.OnOptionsItemSelected(new Android.Views.MenuItem(HomeId, null));
                }
                return activity.HomeShown;
            }
            IMenuItem item = activity.OptionsMenu.FindItem(itemId);
            if (item == null || !item.IsVisible || !item.IsEnabled)
            {
                return false;
            }
            activity.OptionsMenu.PerformIdentifierAction(itemId, MenuPerformFlags.None);
            return true;
        }

        // the home button and back to the app: the current activity is paused and stopped, then started and resumed again
        public static void Leave() => CurrentActivity?.MoveTo(1);

        public static void Return() => CurrentActivity?.MoveTo(3);

        internal static void Finish(Activity activity)
        {
            if (!_activities.Contains(activity))
            {
                return;
            }
            bool wasTop = activity == CurrentActivity;
            activity.MoveTo(0);
            _activities.Remove(activity);
            if (wasTop)
            {
                CurrentActivity?.MoveTo(3);
            }
        }

        internal static void Recreate(Activity old)
        {
            int index = _activities.IndexOf(old);
            if (index < 0)
            {
                return;
            }
            old.IsChangingConfigurations = true;
            old.MoveTo(0);
            var activity = (Activity)Activator.CreateInstance(old.GetType());
            activity.Intent = old.Intent;
            _activities[index] = activity;
            Bring(activity);
        }

        internal static void DialogShown(Dialog dialog) => _dialogs.Add(dialog);

        internal static void DialogDismissed(Dialog dialog) => _dialogs.Remove(dialog);

        // a class of the loaded assemblies, else of the assemblies in AppDir (loaded once, by name)
        private static Type FindType(string name)
        {
            if (name == null)
            {
                return null;
            }
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            if (type != null)
            {
                return type;
            }
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            foreach (string dll in Directory.GetFiles(AppDir, "*.dll"))
            {
                if (!loaded.Contains(Path.GetFileNameWithoutExtension(dll)))
                {
                    try
                    {
                        type ??= Assembly.LoadFrom(dll).GetType(name);
                    }
                    catch (BadImageFormatException)
                    {
                    }
                }
            }
            return type;
        }

        static partial void ResetUi()
        {
            _activities.Clear();
            _dialogs.Clear();
            ActionMode = null;
            ContextMenu = null;
        }
    }
}
