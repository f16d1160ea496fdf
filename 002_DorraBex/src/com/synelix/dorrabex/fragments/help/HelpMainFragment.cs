/*
 * Hosts the help area as a tabbed pager. SetupViewPager adds help, documents, support and imprint
 * tabs only after privacy approval, and adds the privacy tab in every case. The static
 * ACTIVE_TAB_NAV_CASE picks the tab opened in OnCreateView, and the page callback rewrites it on
 * each tab change. That value also drives the highlighted drawer entry, the nav rule reported to
 * the core, and whether the open-externally action is shown. That action opens the privacy PDF
 * through the tab's PrivacyFragment.
 */
using Android.Content;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.uihandler;
using Google.Android.Material.Tabs;
using DorraBex.enums;
using SynelixLogger = QualeVel.SynelixLogger;

namespace com.synelix.dorrabex.fragments.help
{
    public class HelpMainFragment : ServtoothFragment
    {
        private static readonly SynelixLogger _logger = new SynelixLogger(typeof(HelpMainFragment));
        
        /// <summary>
        /// Holds a ServtoothCore nav constant, not a tab index. Other code sets it before this
        /// fragment is built, and OnPageSelected updates it.
        /// </summary>
        public static int ACTIVE_TAB_NAV_CASE;

        private TabLayout _tabLayout;
        private ViewPager2 _viewPager;
        /// <summary>
        /// These positions assume all five tabs exist; before privacy approval the privacy page
        /// sits alone at position 0.
        /// </summary>
        private const int TAB_POSITION_HELP = 0;
        private const int TAB_POSITION_DOCUMENTS = 1;
        private const int TAB_POSITION_SUPPORT = 2;
        private const int TAB_POSITION_IMPRINT = 3;
        private const int TAB_POSITION_PRIVACY = 4;
        
        public HelpMainFragment()
        {
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Android.OS.Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_help, container, false);

            _viewPager = (ViewPager2)view.FindViewById(Resource.Id.viewPager);
            ViewPagerAdapter adapter = SetupViewPager(_viewPager);
            
            _tabLayout = (TabLayout)view.FindViewById(Resource.Id.tabLayout);
            new TabLayoutMediator(_tabLayout, _viewPager, new TabConfigurationStrategy(adapter)).Attach();

            // A value other than the five listed selects no tab here, leaving the default
            // selection.
            if (ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_HELP)
            {
                _tabLayout.GetTabAt(TAB_POSITION_HELP).Select();
            }
            else if (ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_DOCUMENTS)
            {
                _tabLayout.GetTabAt(TAB_POSITION_DOCUMENTS).Select();
            }
            else if (ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_SUPPORT)
            {
                _tabLayout.GetTabAt(TAB_POSITION_SUPPORT).Select();
            }
            else if (ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_IMPRINT)
            {
                _tabLayout.GetTabAt(TAB_POSITION_IMPRINT).Select();
            }
            else if (ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_PRIVACY)
            {
                if (Core.CheckPrivacyApproved() == PrivacyState.Approved)
                {
                    _tabLayout.GetTabAt(TAB_POSITION_PRIVACY).Select();
                }
                else
                {
                    // Without approval only the privacy page exists, at position 0, so selecting
                    // the help position shows it.
                    _tabLayout.GetTabAt(TAB_POSITION_HELP).Select();
                }
            }
            
            return view;
        }

        public override bool OnOptionsItemSelected(int itemId)
        {
            if (itemId == Resource.Id.action_open_in_external_viewer)
            {
                // Stays null unless the current tab holds a PrivacyFragment; in that case nothing
                // opens, but the menu item still counts as handled.
                PrivacyFragment privacyFragment = null;
                
                if (_viewPager?.Adapter != null)
                {

                    if (_viewPager.Adapter is ViewPagerAdapter adapter)
                    {
                        // The tab position can index the adapter because TabLayoutMediator builds
                        // the tabs in adapter order.
                        var currentPosition = _tabLayout.SelectedTabPosition;
                        privacyFragment = adapter.GetFragmentAt(currentPosition) as PrivacyFragment;
                    }
                }

                // Errors from opening the viewer are logged and do not leave this handler.
                try
                {
                    if (privacyFragment != null)
                    {
                        privacyFragment.OpenPdfExternally(Context, true);
                    }
                }
                catch (System.Exception e)
                {
                    _logger.Log(e);
                }
                
                return true;
            }

            return base.OnOptionsItemSelected(itemId);
        }

        private ViewPagerAdapter SetupViewPager(ViewPager2 viewPager)
        {
            ViewPagerAdapter adapter = new ViewPagerAdapter(ChildFragmentManager, this);
            // The order of the AddFragment calls fixes the tab positions that the TAB_POSITION
            // constants rely on.
            if (Core.CheckPrivacyApproved() == PrivacyState.Approved)
            {
                adapter.AddFragment(new HelpFragment(), GetString(Resource.String.nav_help));
                adapter.AddFragment(new DocumentsFragment(), GetString(Resource.String.nav_documents));
                adapter.AddFragment(new SupportFragment(), GetString(Resource.String.nav_support));
                adapter.AddFragment(new ImprintFragment(), GetString(Resource.String.nav_imprint));
            }
            adapter.AddFragment(new PrivacyFragment(), GetString(Resource.String.privacy_title));

            viewPager.RegisterOnPageChangeCallback(new OnPageChangeLister(this));
            viewPager.Adapter = adapter;

            return adapter;
        }

        internal override int GetNavRuleOfPage()
        {
            return ACTIVE_TAB_NAV_CASE;
        }

        internal override string GetTitleForPage(Context c)
        {
            return c.GetString(Resource.String.nav_help);
        }
        
        /// <summary>
        /// Mirrors OnPageSelected, so the open-externally action is offered only while the privacy
        /// tab is active.
        /// </summary>
        internal override CommandBarAction[] RequiredActions()
        {
            if (ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_PRIVACY)
            {
                return new[] { CommandBarAction.OpenPdfExternally };
            }
            
            return base.RequiredActions();
        }
        
        public class OnPageChangeLister : ViewPager2.OnPageChangeCallback
        {
            private HelpMainFragment _helpMainFragment;

            public OnPageChangeLister(HelpMainFragment helpMainFragment)
            {
                _helpMainFragment = helpMainFragment;
            }

            /// <summary>
            /// Determine which page of the view pager is displayed.
            /// </summary>
            /// <param name="newPosition">the selected position of the tabLayout</param>
            public override void OnPageSelected(int newPosition)
            {
                var core = ServtoothCore.GetInstance();
                base.OnPageSelected(newPosition);
                
                // Before approval position 0 is the privacy page, so it must map to NAV_PRIVACY
                // rather than NAV_HELP.
                if (newPosition == TAB_POSITION_HELP && core.CheckPrivacyApproved() != PrivacyState.Approved)
                {
                    HelpMainFragment.ACTIVE_TAB_NAV_CASE = ServtoothCore.NAV_PRIVACY;
                }
                else
                {
                    switch (newPosition)
                    {
                        // The help and documents tabs both report NAV_HELP.
                        case TAB_POSITION_HELP:
                        case TAB_POSITION_DOCUMENTS:
                            HelpMainFragment.ACTIVE_TAB_NAV_CASE = ServtoothCore.NAV_HELP;
                            break;
                        case TAB_POSITION_SUPPORT:
                            HelpMainFragment.ACTIVE_TAB_NAV_CASE = ServtoothCore.NAV_SUPPORT;
                            break;
                        case TAB_POSITION_IMPRINT:
                            HelpMainFragment.ACTIVE_TAB_NAV_CASE = ServtoothCore.NAV_IMPRINT;
                            break;
                        case TAB_POSITION_PRIVACY:
                            HelpMainFragment.ACTIVE_TAB_NAV_CASE = ServtoothCore.NAV_PRIVACY;
                            break;
                    }
                }
                
                core.NavigationActivity?.UpdateHighlightedPageInNavDrawer(ACTIVE_TAB_NAV_CASE);

                // Actions are cleared first, the PDF action is re-added only for privacy, and the
                // toggle then applies the result to the bar.
                _helpMainFragment.HideAllActions();
                if (ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_PRIVACY)
                {
                    _helpMainFragment.ShowOpenPdfExternally();
                }

                _helpMainFragment.ToggleVisibilityOfActions();
            }
        }
    }
}
