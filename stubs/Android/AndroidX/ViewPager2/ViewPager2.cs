// Stand-in for the Android host: AndroidX.ViewPager2 (ViewPager2, FragmentStateAdapter) and AndroidX.RecyclerView's adapter.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView : Android.Views.ViewGroup
    {
        public RecyclerView(Context context) : base(context)
        {
        }

        public abstract partial class Adapter : Java.Lang.Object
        {
            internal event Action Changed;

            public abstract int ItemCount { get; }

            public void NotifyDataSetChanged() => Changed?.Invoke();
        }
    }
}

namespace AndroidX.ViewPager2.Widget
{
    // shows the current page (its one child) once on the screen; page changes go to the callbacks, the first one on the first layout
    public partial class ViewPager2 : Android.Views.ViewGroup
    {
        private readonly List<OnPageChangeCallback> _callbacks = new List<OnPageChangeCallback>();
        private AndroidX.RecyclerView.Widget.RecyclerView.Adapter _adapter;
        private int _reported = -1;

        public ViewPager2(Context context) : base(context)
        {
        }

        public AndroidX.RecyclerView.Widget.RecyclerView.Adapter Adapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter != null)
                {
                    _adapter.Changed -= RequestPageLayout;
                }
                _adapter = value;
                CurrentItem = 0;
                _reported = -1;
                if (value != null)
                {
                    value.Changed += RequestPageLayout;
                }
                RequestPageLayout();
            }
        }

        public int CurrentItem { get; private set; }

        /// <summary>
        /// smoothScroll is ignored: the page switches at once, where ViewPager2 animates the scroll
        /// when it is true.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            int count = _adapter?.ItemCount ?? 0;
            if (count == 0)
            {
                return;
            }
            CurrentItem = Math.Clamp(item, 0, count - 1);
            DispatchSelected();
            RequestPageLayout();
        }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => _callbacks.Add(callback);

        private void DispatchSelected()
        {
            if (_reported != CurrentItem)
            {
                _reported = CurrentItem;
                _callbacks.ToList().ForEach(c => c.OnPageSelected(CurrentItem));
            }
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            RequestPageLayout();
        }

        private void RequestPageLayout() => PostLayout(LayoutPage);

        private void LayoutPage()
        {
            int count = _adapter?.ItemCount ?? 0;
            CurrentItem = Math.Clamp(CurrentItem, 0, Math.Max(count - 1, 0));
            // Only a FragmentStateAdapter yields pages in this stub; any other adapter leaves the
            // pager empty, unlike ViewPager2, which binds views through its RecyclerView.
            View page = count > 0 ? (_adapter as AndroidX.ViewPager2.Adapter.FragmentStateAdapter)?.ShowPage(this, CurrentItem) : null;
            if (GetChildAt(0) != page)
            {
                RemoveAllViews();
                if (page != null)
                {
                    AddView(page);
                }
            }
            if (count > 0)
            {
                DispatchSelected();
            }
        }

        public abstract partial class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageSelected(int position)
            {
            }
        }
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    // each page's fragment is made once and added to the fragment manager given; the shown page is resumed, the others only started;
    // the pages stay in that manager (a fragment's child manager takes them with it when the fragment is destroyed)
    public abstract partial class FragmentStateAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        private readonly FragmentManager _manager;
        private readonly Dictionary<int, AndroidX.Fragment.App.Fragment> _pages = new Dictionary<int, AndroidX.Fragment.App.Fragment>();

        /// <summary>
        /// The lifecycle argument is ignored here; AndroidX's adapter observes it to manage its
        /// fragments.
        /// </summary>
        public FragmentStateAdapter(FragmentManager fragmentManager, AndroidX.Lifecycle.Lifecycle lifecycle)
        {
            _manager = fragmentManager;
        }

        public abstract AndroidX.Fragment.App.Fragment CreateFragment(int position);

        internal View ShowPage(Android.Views.ViewGroup pager, int position)
        {
            if (!_pages.TryGetValue(position, out var fragment))
            {
                fragment = CreateFragment(position);
                _pages[position] = fragment;
                fragment.ContainerView = new FrameLayout(pager.Context);
                _manager.Add(fragment);
            }
            foreach (var page in _pages)
            {
                _manager.SetMaxState(page.Value, page.Key == position ? 5 : 4);
            }
            return fragment.ContainerView;
        }
    }
}
