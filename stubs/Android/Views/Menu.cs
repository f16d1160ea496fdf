// Stand-in for the Android host: Android.Views menus (options, toolbar, action mode and context menus), MenuInflater and ActionMode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;

namespace Android.Views
{
    public enum MenuPerformFlags
    {
        None = 0,
    }

    public partial interface IMenu : IJavaObject
    {
        IMenuItem Add(int titleRes);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();

        // runs the item's action (the toolbar's, action mode's, activity's or context menu's handler); false when not handled
        bool PerformIdentifierAction(int id, MenuPerformFlags flags);
    }

    public partial interface IContextMenu : IMenu
    {
    }

    public partial interface IContextMenuContextMenuInfo : IJavaObject
    {
    }

    public partial interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        string Title { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        Drawable Icon { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetIcon(int iconRes);
    }

    internal sealed partial class StandInMenu : Java.Lang.Object, IContextMenu
    {
        private readonly Context _context;
        private readonly List<MenuItem> _items = new List<MenuItem>();

        internal StandInMenu(Context context, Func<IMenuItem, bool> onSelected)
        {
            _context = context;
            OnSelected = onSelected;
        }

        internal Func<IMenuItem, bool> OnSelected { get; set; }

        public IMenuItem Add(int titleRes) => AddItem(0, _context.GetString(titleRes));

        internal MenuItem AddItem(int id, string title)
        {
            var item = new MenuItem(id, title);
            _items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem GetItem(int index) => _items[index];

        public int Size() => _items.Count;

        internal void Clear() => _items.Clear();

        public bool PerformIdentifierAction(int id, MenuPerformFlags flags)
        {
            IMenuItem item = FindItem(id);
            return item != null && item.IsEnabled && OnSelected != null && OnSelected(item);
        }
    }

    internal sealed partial class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int id, string title)
        {
            ItemId = id;
            Title = title;
        }

        public int ItemId { get; }
        public string Title { get; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public Drawable Icon { get; private set; }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            Icon = iconRes == 0 ? null : Drawable.Placeholder(iconRes);
            return this;
        }

        public override string ToString() => Title;
    }

    public partial class MenuInflater : Java.Lang.Object
    {
        private static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        private readonly Context _context;

        public MenuInflater(Context context)
        {
            _context = context;
        }

        // Resources/menu/<name>.xml: every <item> (also those in groups and sub-menus) with id, title, visible, enabled, icon
        public void Inflate(int menuRes, IMenu menu)
        {
            Resources res = _context.Resources;
            string name = res.GetResourceEntryName(menuRes);
            string file = Host.FindResourceFile("menu", name, res.Configuration.Locale.Language) ?? throw new Resources.NotFoundException("menu/" + name);
            // Only menus built by this stub can be filled, as any other IMenu fails this cast;
            // Android's inflater fills any Menu.
            var target = (StandInMenu)menu;
            // Items of sub-menus land in this same flat menu, in file order, and checkable,
            // orderInCategory and showAsAction are not read; Android builds a SubMenu for them and
            // sorts by orderInCategory.
            foreach (var e in XDocument.Load(file).Descendants("item"))
            {
                bool groupVisible = (string)e.Parent.Attribute(A + "visible") != "false" || e.Parent.Name.LocalName != "group";
                bool groupEnabled = (string)e.Parent.Attribute(A + "enabled") != "false" || e.Parent.Name.LocalName != "group";
                MenuItem item = target.AddItem(res.ResolveReference((string)e.Attribute(A + "id")), res.ResolveText((string)e.Attribute(A + "title")));
                item.SetVisible(groupVisible && (string)e.Attribute(A + "visible") != "false");
                item.SetEnabled(groupEnabled && (string)e.Attribute(A + "enabled") != "false");
                item.SetIcon(res.ResolveReference((string)e.Attribute(A + "icon")));
            }
        }
    }

    public partial class ActionMode : Java.Lang.Object
    {
        private readonly ICallback _callback;
        private bool _finished;

        internal ActionMode(Context context, ICallback callback)
        {
            _callback = callback;
            Menu = new StandInMenu(context, item => _callback.OnActionItemClicked(this, item));
            MenuInflater = new MenuInflater(context);
        }

        internal event Action Finished;

        public string Title { get; set; }
        public IMenu Menu { get; }
        public MenuInflater MenuInflater { get; }

        public void Finish()
        {
            if (_finished)
            {
                return;
            }
            _finished = true;
            _callback.OnDestroyActionMode(this);
            if (Host.ActionMode == this)
            {
                Host.ActionMode = null;
            }
            Finished?.Invoke();
        }

        public partial interface ICallback : IJavaObject
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}
