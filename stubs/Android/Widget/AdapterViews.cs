// Stand-in for the Android host: Android.Widget adapters and adapter views (ListView, GridView, Spinner) with choice modes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public partial interface IListAdapter : IAdapter
    {
    }

    public partial interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    // the adapter keeps its own copy of the items it was given (as a .NET list handed to Java is copied)
    public partial class ArrayAdapter : BaseAdapter
    {
        internal readonly List<object> Items = new List<object>();
        private readonly int _resource;

        internal ArrayAdapter(Context context, int resource)
        {
            Context = context;
            _resource = resource;
        }

        public Context Context { get; }

        public override int Count => Items.Count;

        public override Java.Lang.Object GetItem(int position) => Items[position] as Java.Lang.Object ?? (Items[position] == null ? null : new Java.Lang.Object.Boxed(Items[position]));

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView ?? LayoutInflater.From(Context).Inflate(_resource, parent, false);
            (view as TextView ?? throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView")).Text = Items[position]?.ToString();
            return view;
        }

        public void Clear()
        {
            Items.Clear();
            NotifyDataSetChanged();
        }
    }

    public partial class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource)
        {
            Items.AddRange(objects.Cast<object>());
        }

        public ArrayAdapter(Context context, int resource, T[] objects) : this(context, resource, (IList<T>)objects)
        {
        }

        public new T GetItem(int position) => (T)Items[position];

        public void AddAll(ICollection<T> collection)
        {
            Items.AddRange(collection.Cast<object>());
            NotifyDataSetChanged();
        }
    }

    public abstract partial class AdapterView : ViewGroup
    {
        private IAdapter _adapter;
        private IOnItemClickListener _itemClickListener;
        private EventHandler<ItemClickEventArgs> _itemClick;

        protected AdapterView(Context context) : base(context)
        {
        }

        internal IAdapter RawAdapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter is BaseAdapter old)
                {
                    old.Changed -= DataChanged;
                }
                _adapter = value;
                if (value is BaseAdapter adapter)
                {
                    adapter.Changed += DataChanged;
                }
                DataChanged();
            }
        }

        // stand-in: the item views the adapter made for this view (a list's rows, a spinner's drop-down entries)
        public virtual IReadOnlyList<View> ItemViews => Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();

        public IOnItemClickListener OnItemClickListener
        {
            get { return _itemClickListener; }
            set
            {
                _itemClickListener = value;
                _itemClick = null;
            }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick
        {
            add
            {
                _itemClickListener = null;
                _itemClick += value;
            }
            remove { _itemClick -= value; }
        }

        public IOnItemSelectedListener OnItemSelectedListener { get; set; }

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (_itemClickListener != null)
            {
                _itemClickListener.OnItemClick(this, view, position, id);
                return true;
            }
            if (_itemClick != null)
            {
                _itemClick(this, new ItemClickEventArgs(this, view, position, id));
                return true;
            }
            return false;
        }

        internal virtual void DataChanged() => RequestItemLayout();

        internal override void OnAttached()
        {
            base.OnAttached();
            RequestItemLayout();
        }

        // the adapter is asked for its views on the next layout pass (posted), once the view is on the screen
        internal void RequestItemLayout() => PostLayout(LayoutItems);

        /// <summary>
        /// Unlike Android's ListView, which makes views only for the rows that fit on screen and
        /// recycles rows that scroll off, this asks the adapter for a view for every item on each
        /// pass and offers the old child at the same index as the convertView.
        /// </summary>
        internal virtual void LayoutItems()
        {
            var old = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
            RemoveAllViews();
            for (int i = 0; i < (_adapter?.Count ?? 0); i++)
            {
                View item = _adapter.GetView(i, i < old.Count ? old[i] : null, this);
                if (item != null && item.Parent == null)
                {
                    AddView(item);
                }
            }
        }

        public partial interface IOnItemClickListener : IJavaObject
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public partial interface IOnItemSelectedListener : IJavaObject
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);
            void OnNothingSelected(AdapterView parent);
        }

        public partial class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public partial class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(View targetView, int position, long id)
            {
                TargetView = targetView;
                Position = position;
                Id = id;
            }

            public View TargetView { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        MultipleModal = 3,
    }

    public abstract partial class AbsListView : AdapterView
    {
        private readonly SortedList<int, bool> _checked = new SortedList<int, bool>();
        private ChoiceMode _choiceMode;
        private IMultiChoiceModeListener _multiChoice;
        private ActionMode _mode;

        protected AbsListView(Context context) : base(context)
        {
        }

        public ChoiceMode ChoiceMode
        {
            get { return _choiceMode; }
            set
            {
                _mode?.Finish();
                _choiceMode = value;
                _checked.Clear();
            }
        }

        public SparseBooleanArray CheckedItemPositions => _choiceMode == ChoiceMode.None ? null : new SparseBooleanArray(_checked);

        public bool IsItemChecked(int position) => _checked.TryGetValue(position, out bool value) && value;

        public void SetMultiChoiceModeListener(IMultiChoiceModeListener listener) => _multiChoice = listener;

        public void SetItemChecked(int position, bool value)
        {
            switch (_choiceMode)
            {
                case ChoiceMode.None:
                    return;
                case ChoiceMode.Single:
                    // Android clears the choices only when checking a row, or when unchecking the
                    // row that is already checked; here unchecking any row, say row 5 while row 3
                    // is checked, also clears row 3.
                    _checked.Clear();
                    if (value)
                    {
                        _checked[position] = true;
                    }
                    return;
            }
            // With no multi-choice listener set, Android throws IllegalStateException when a row
            // is checked in modal mode; this stub returns quietly and leaves the row unchecked.
            if (_choiceMode == ChoiceMode.MultipleModal && value && _mode == null && !StartActionMode())
            {
                return;
            }
            // as Android, an unchecked row stays in CheckedItemPositions with false until the choices are cleared
            bool changed = IsItemChecked(position) != value;
            _checked[position] = value;
            if (_mode != null)
            {
                if (changed)
                {
                    _multiChoice.OnItemCheckedStateChanged(_mode, position, RawAdapter?.GetItemId(position) ?? position, value);
                }
                if (!_checked.ContainsValue(true))
                {
                    _mode?.Finish();
                }
            }
        }

        // with an action mode running a tap checks or unchecks the row instead of clicking it
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (_choiceMode == ChoiceMode.MultipleModal && _mode != null)
            {
                SetItemChecked(position, !IsItemChecked(position));
                return true;
            }
            if (_choiceMode == ChoiceMode.Multiple)
            {
                SetItemChecked(position, !IsItemChecked(position));
            }
            else if (_choiceMode == ChoiceMode.Single)
            {
                SetItemChecked(position, true);
            }
            return base.PerformItemClick(view, position, id);
        }

        // stand-in: a long press on a row starts the multi-choice action mode, or opens the context menu the fragment registered
        public bool PerformItemLongClick(int position)
        {
            if (_choiceMode == ChoiceMode.MultipleModal)
            {
                if (_mode == null)
                {
                    SetItemChecked(position, true);
                }
                return true;
            }
            if (ContextMenuCreator == null)
            {
                return false;
            }
            var menu = new StandInMenu(Context, ContextItemSelected);
            ContextMenuCreator(menu, new AdapterContextMenuInfo(GetChildAt(position), position, RawAdapter?.GetItemId(position) ?? position));
            if (menu.Size() > 0)
            {
                menu.OnSelected = item =>
                {
                    Host.ContextMenu = null;
                    return ContextItemSelected(item);
                };
                Host.ContextMenu = menu;
            }
            return true;
        }

        private bool StartActionMode()
        {
            var mode = new ActionMode(Context, _multiChoice);
            if (_multiChoice == null || !_multiChoice.OnCreateActionMode(mode, mode.Menu))
            {
                return false;
            }
            _multiChoice.OnPrepareActionMode(mode, mode.Menu);
            // as Android, the list lays its rows out again when the selection mode ends
            mode.Finished += () =>
            {
                _mode = null;
                _checked.Clear();
                RequestItemLayout();
            };
            _mode = mode;
            Host.ActionMode = mode;
            return true;
        }

        public partial interface IMultiChoiceModeListener : ActionMode.ICallback
        {
            void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked);
        }
    }

    public partial class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get { return (IListAdapter)RawAdapter; }
            set { RawAdapter = value; }
        }
    }

    public partial class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter
        {
            get { return (IListAdapter)RawAdapter; }
            set { RawAdapter = value; }
        }

        public int NumColumns { get; private set; } = 1;

        /// <summary>
        /// Only stores the number; unlike Android's GridView, the items are not placed in columns,
        /// and the children are added just as a ListView's are.
        /// </summary>
        public void SetNumColumns(int numColumns) => NumColumns = numColumns;
    }

    public abstract partial class AbsSpinner : AdapterView
    {
        protected AbsSpinner(Context context) : base(context)
        {
        }
    }

    // the selection callback comes on the next layout pass (posted), also for the first selection after the adapter is set, as on Android
    public partial class Spinner : AbsSpinner
    {
        private int _reported = -1;

        public Spinner(Context context) : base(context)
        {
        }

        public ISpinnerAdapter Adapter
        {
            get { return (ISpinnerAdapter)RawAdapter; }
            set
            {
                SelectedItemPosition = (value?.Count ?? 0) > 0 ? 0 : -1;
                RawAdapter = value;
            }
        }

        public int SelectedItemPosition { get; private set; } = -1;

        public string Prompt { get; set; }

        public override IReadOnlyList<View> ItemViews => Enumerable.Range(0, Adapter?.Count ?? 0).Select(i => Adapter.GetDropDownView(i, null, this)).ToList();

        public void SetSelection(int position)
        {
            if (position >= 0 && position < (Adapter?.Count ?? 0))
            {
                SelectedItemPosition = position;
                RequestItemLayout();
            }
        }

        internal override void DataChanged()
        {
            int count = Adapter?.Count ?? 0;
            SelectedItemPosition = count == 0 ? -1 : Math.Min(Math.Max(SelectedItemPosition, 0), count - 1);
            base.DataChanged();
        }

        internal override void LayoutItems()
        {
            View old = GetChildAt(0);
            RemoveAllViews();
            View selected = SelectedItemPosition >= 0 ? Adapter.GetView(SelectedItemPosition, old, this) : null;
            if (selected != null)
            {
                AddView(selected);
            }
            if (_reported != SelectedItemPosition)
            {
                _reported = SelectedItemPosition;
                if (SelectedItemPosition >= 0)
                {
                    OnItemSelectedListener?.OnItemSelected(this, selected, SelectedItemPosition, Adapter.GetItemId(SelectedItemPosition));
                }
                else
                {
                    OnItemSelectedListener?.OnNothingSelected(this);
                }
            }
        }
    }
}
