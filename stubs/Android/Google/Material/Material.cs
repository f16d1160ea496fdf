// Stand-in for the Android host: Google.Android.Material (TabLayout, TabLayoutMediator, SwitchMaterial).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.Widget;

namespace Google.Android.Material.Tabs
{
    // each tab is a TabView child (its text; a tap selects the tab)
    public partial class TabLayout : HorizontalScrollView
    {
        private readonly List<Tab> _tabs = new List<Tab>();

        public TabLayout(Context context) : base(context)
        {
        }

        public int SelectedTabPosition { get; private set; } = -1;

        internal Action<Tab> TabSelected { get; set; }

        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

        internal void AddTab(Tab tab)
        {
            tab.Position = _tabs.Count;
            _tabs.Add(tab);
            AddView(tab.View);
            if (SelectedTabPosition < 0)
            {
                SelectTab(tab, false);
            }
        }

        internal void RemoveAllTabs()
        {
            _tabs.Clear();
            RemoveAllViews();
            SelectedTabPosition = -1;
        }

        internal void SelectTab(Tab tab, bool notify)
        {
            // Tapping the tab that is already selected does nothing here, while Material's
            // TabLayout reports it to its listeners as a reselection.
            if (tab == null || tab.Position == SelectedTabPosition)
            {
                return;
            }
            SelectedTabPosition = tab.Position;
            _tabs.ForEach(t => t.View.Selected = t == tab);
            if (notify)
            {
                TabSelected?.Invoke(tab);
            }
        }

        public partial class Tab : Java.Lang.Object
        {
            private readonly TabLayout _parent;

            internal Tab(TabLayout parent)
            {
                _parent = parent;
                View = new TabView(parent.Context, this);
            }

            public int Position { get; internal set; }
            public TabView View { get; }
            public string Text => View.Text;
            public bool IsSelected => _parent.SelectedTabPosition == Position;

            public Tab SetText(string text)
            {
                View.Text = text;
                return this;
            }

            public void Select() => _parent.SelectTab(this, true);
        }

        public partial class TabView : TextView
        {
            internal TabView(Context context, Tab tab) : base(context)
            {
                Click += (sender, e) => tab.Select();
            }
        }
    }

    // tabs from the pager's adapter through the strategy; a selected tab selects the page and the other way round
    public partial class TabLayoutMediator : Java.Lang.Object
    {
        private readonly TabLayout _tabLayout;
        private readonly AndroidX.ViewPager2.Widget.ViewPager2 _viewPager;
        private readonly ITabConfigurationStrategy _strategy;

        public TabLayoutMediator(TabLayout tabLayout, AndroidX.ViewPager2.Widget.ViewPager2 viewPager, ITabConfigurationStrategy strategy)
        {
            _tabLayout = tabLayout;
            _viewPager = viewPager;
            _strategy = strategy;
        }

        /// <summary>
        /// A second Attach registers another page callback and refills the tabs here, while the
        /// Material library throws IllegalStateException once a mediator is already attached.
        /// </summary>
        public void Attach()
        {
            var adapter = _viewPager.Adapter ?? throw new InvalidOperationException("TabLayoutMediator attached before ViewPager2 has an adapter");
            _viewPager.RegisterOnPageChangeCallback(new PageCallback(_tabLayout));
            _tabLayout.TabSelected = tab => _viewPager.SetCurrentItem(tab.Position, true);
            adapter.Changed += Populate;
            Populate();
        }

        private void Populate()
        {
            _tabLayout.RemoveAllTabs();
            for (int i = 0; i < _viewPager.Adapter.ItemCount; i++)
            {
                var tab = new TabLayout.Tab(_tabLayout);
                _strategy.OnConfigureTab(tab, i);
                _tabLayout.AddTab(tab);
            }
            _tabLayout.SelectTab(_tabLayout.GetTabAt(_viewPager.CurrentItem), false);
        }

        public partial interface ITabConfigurationStrategy : IJavaObject
        {
            void OnConfigureTab(TabLayout.Tab tab, int position);
        }

        private sealed partial class PageCallback : AndroidX.ViewPager2.Widget.ViewPager2.OnPageChangeCallback
        {
            private readonly TabLayout _tabLayout;

            internal PageCallback(TabLayout tabLayout)
            {
                _tabLayout = tabLayout;
            }

            public override void OnPageSelected(int position) => _tabLayout.SelectTab(_tabLayout.GetTabAt(position), false);
        }
    }
}

namespace Google.Android.Material.SwitchMaterial
{
    public partial class SwitchMaterial : SwitchCompat
    {
        public SwitchMaterial(Context context) : base(context)
        {
        }
    }
}
