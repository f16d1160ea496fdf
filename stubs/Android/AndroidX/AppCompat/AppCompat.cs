// Stand-in for the Android host: AndroidX.AppCompat (AppCompatActivity, ActionBar, ActionBarDrawerToggle, Toolbar, SwitchCompat),
// AndroidX.DrawerLayout and AndroidX.Core.View.GravityCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.Core.View
{
    public partial class GravityCompat : Java.Lang.Object
    {
        /// <summary>
        /// GravityCompat here is a plain constant, while the real class also has methods.
        /// </summary>
        public const int Start = 0x800003;
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar != null && toolbar.Title == null)
            {
                toolbar.Title = Title;
            }
        }

        internal override void OnTitleChanged(string title)
        {
            if (SupportActionBar != null)
            {
                SupportActionBar.Title = title;
            }
        }

        internal override bool HomeShown => SupportActionBar?.HomeAsUp == true;
    }

    // the support action bar shows its title on the toolbar it was made from
    public partial class ActionBar : Java.Lang.Object
    {
        private readonly AndroidX.AppCompat.Widget.Toolbar _toolbar;

        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            _toolbar = toolbar;
        }

        public string Title
        {
            get { return _toolbar.Title; }
            set { _toolbar.Title = value; }
        }

        // stand-in: the home (drawer) button is shown
        public bool HomeAsUp { get; private set; }

        /// <summary>
        /// This has no effect here. The real action bar hides or shows its title with this flag.
        /// </summary>
        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;

        public void SetHomeButtonEnabled(bool enabled)
        {
        }
    }

    public abstract partial class AppCompatDelegate : Java.Lang.Object
    {
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    // the home item (android.R.id.home) opens and closes the start drawer, unless the drawer is locked
    public partial class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        private readonly AndroidX.DrawerLayout.Widget.DrawerLayout _drawerLayout;

        /// <summary>
        /// The toolbar and both description resources are ignored. The real toggle puts its drawer
        /// icon on the toolbar and opens or closes the drawer when that icon is tapped.
        /// </summary>
        public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            _drawerLayout = drawerLayout;
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        /// <summary>
        /// This does nothing here. The real toggle updates its drawer icon to match whether the
        /// drawer is open.
        /// </summary>
        public void SyncState()
        {
        }

        public void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item == null || item.ItemId != Host.HomeId || !DrawerIndicatorEnabled)
            {
                return false;
            }
            int start = AndroidX.Core.View.GravityCompat.Start;
            if (_drawerLayout.IsDrawerOpen(start))
            {
                _drawerLayout.CloseDrawer(start);
            }
            else if (_drawerLayout.LockMode != AndroidX.DrawerLayout.Widget.DrawerLayout.LockModeLockedClosed)
            {
                _drawerLayout.OpenDrawer(start);
            }
            return true;
        }

        public virtual void OnDrawerClosed(View drawerView)
        {
        }

        public virtual void OnDrawerOpened(View drawerView)
        {
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public partial class Toolbar : Android.Views.ViewGroup
    {
        private EventHandler<MenuItemClickEventArgs> _menuItemClick;

        public Toolbar(Context context) : base(context)
        {
            Menu = new StandInMenu(context, item =>
            {
                var e = new MenuItemClickEventArgs(true, item);
                _menuItemClick?.Invoke(this, e);
                return _menuItemClick != null && e.Handled;
            });
        }

        public string Title { get; set; }
        public IMenu Menu { get; }
        public Drawable OverflowIcon { get; set; }

        public void SetTitle(int resId) => Title = Context.GetString(resId);

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick
        {
            add { _menuItemClick += value; }
            remove { _menuItemClick -= value; }
        }

        public partial class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }

    public partial class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    // a child with android:layout_gravity start/left/end/right is a drawer: invisible while closed
    public partial class DrawerLayout : Android.Views.ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;

        private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();

        public DrawerLayout(Context context) : base(context)
        {
        }

        internal int LockMode { get; private set; }

        public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);

        public void SetDrawerLockMode(int lockMode)
        {
            LockMode = lockMode;
            if (lockMode == LockModeLockedClosed)
            {
                foreach (var drawer in Drawers())
                {
                    CloseDrawer(drawer);
                }
            }
        }

        public bool IsDrawerOpen(int gravity) => Drawer(gravity)?.Visibility == ViewStates.Visible;

        public bool IsDrawerOpen(View drawer) => drawer != null && IsDrawer(drawer) && drawer.Visibility == ViewStates.Visible;

        /// <summary>
        /// OpenDrawer and CloseDrawer(int) quietly ignore a gravity with no matching drawer, while
        /// the real DrawerLayout throws an IllegalArgumentException.
        /// </summary>
        internal void OpenDrawer(int gravity)
        {
            View drawer = Drawer(gravity);
            if (drawer != null && drawer.Visibility != ViewStates.Visible)
            {
                drawer.Visibility = ViewStates.Visible;
                _listeners.ToList().ForEach(l => l.OnDrawerOpened(drawer));
            }
        }

        public void CloseDrawer(int gravity) => CloseDrawer(Drawer(gravity));

        public void CloseDrawer(View drawer)
        {
            if (drawer != null && IsDrawer(drawer) && drawer.Visibility == ViewStates.Visible)
            {
                drawer.Visibility = ViewStates.Invisible;
                _listeners.ToList().ForEach(l => l.OnDrawerClosed(drawer));
            }
        }

        internal override void OnChildAdded(View child)
        {
            if (IsDrawer(child))
            {
                child.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Start and end count as left and right, as in a left-to-right layout, while the real
        /// DrawerLayout resolves them by layout direction. For example, Start is 0x800003, and
        /// masked with 7 it gives 3.
        /// </summary>
        private static bool IsDrawer(View child) => (child.LayoutParameters?.Gravity & 7) is 3 or 5;

        private IEnumerable<View> Drawers() => Enumerable.Range(0, ChildCount).Select(GetChildAt).Where(IsDrawer).ToList();

        private View Drawer(int gravity) => Drawers().FirstOrDefault(d => (d.LayoutParameters.Gravity & 7) == (gravity & 7));

        public partial interface IDrawerListener : IJavaObject
        {
            void OnDrawerClosed(View drawerView);
            void OnDrawerOpened(View drawerView);
        }
    }
}
