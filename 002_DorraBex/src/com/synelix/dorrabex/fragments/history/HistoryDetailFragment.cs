/*
 * Shows one saved historic record as four tabbed sub-pages (real-time, data set, input logic,
 * event logic) and lets the user share or delete it. The record comes from
 * Core.CurrentHistoricData, which the history list sets before navigating here, and that shared
 * slot is cleared again when the fragment detaches. Sharing goes through a choice dialog that
 * calls back into ChooseShareOrSaveAndHowFragmentCallBack: the site status is shared as prepared
 * share content, while a data set is exported as an XML file and sent through a content URI.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Core.Content;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.fragments.sitestatus;
using com.synelix.dorrabex.uihandler;
using Google.Android.Material.Tabs;
using DorraBex.enums;
using DorraBex.objects;
using System;

namespace com.synelix.dorrabex.fragments.history
{
    public class HistoryDetailFragment : ServtoothFragment
    {
        private TabLayout _tabLayout;
        private AndroidX.ViewPager2.Widget.ViewPager2 _viewPager;
        /// <summary>
        /// Captured once in OnCreateView and used by the delete action; the share callback reads
        /// Core.CurrentHistoricData instead.
        /// </summary>
        private HistoricData _historicData;

        public HistoryDetailFragment()
        {
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.page_detail_historic_values_view, container, false);

            _viewPager = view.FindViewById<AndroidX.ViewPager2.Widget.ViewPager2>(Resource.Id.viewPager);
            ViewPagerAdapter fragmentAdapter = SetupViewPager(this._viewPager);

           _tabLayout = (TabLayout) view.FindViewById(Resource.Id.sliding_tabs);
           // The mediator links the tab strip to the pager so selecting a tab pages and paging
           // moves the tab; the strategy gets the adapter that holds the titles added in
           // SetupViewPager.
           TabLayoutMediator tabLayoutMediator = new TabLayoutMediator(this._tabLayout, this._viewPager, new TabConfigurationStrategy(fragmentAdapter));
           tabLayoutMediator.Attach();

            ServtoothCore core = Core;
            _historicData = core.CurrentHistoricData;

            // Prepares the share content up front, before any share action is chosen.
            SetSiteDataAsShareIntent(_historicData);

            return view;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            // Clearing the shared record makes GetTitleForPage fall back to the generic history
            // title once this page is gone.
            Core.CurrentHistoricData = null;
        }

        private ViewPagerAdapter SetupViewPager(AndroidX.ViewPager2.Widget.ViewPager2 viewPager)
        {
            // The tabs are children of this fragment, so they are managed by ChildFragmentManager;
            // tab order follows the order of the AddFragment calls.
            ViewPagerAdapter viewPagerAdapter = new ViewPagerAdapter(ChildFragmentManager, this);

            viewPagerAdapter.AddFragment(new HistoryRTFragment(), GetString(Resource.String.page_real_time_title));
            viewPagerAdapter.AddFragment(new HistoryDSFragment(), GetString(Resource.String.page_data_set_title));
            viewPagerAdapter.AddFragment(new HistoryILFragment(), GetString(Resource.String.page_input_logic_title));
            viewPagerAdapter.AddFragment(new HistoryELFragment(), GetString(Resource.String.page_event_logic_title));

            viewPager.Adapter = viewPagerAdapter;

            return viewPagerAdapter;
        }

        #region overridden methods

        internal override string GetTitleForPage(Context c)
        {
            return Core.CurrentHistoricData != null ? Core.CurrentHistoricData.Name : c.GetString(Resource.String.page_history_title);
        }

        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_HISTORY_DETAIL;
        }

        #endregion overridden methods

        #region overridden methods

        internal override CommandBarAction[] RequiredActions()
        {
            return new CommandBarAction[]
            {
                CommandBarAction.Share,
                CommandBarAction.Delete
            };
        }

        public override bool OnOptionsItemSelected(int itemId)
        {
            if (itemId == Resource.Id.action_delete)
            {
                if(IsAdded)
                {
                    // NAV_HISTORY is handed to the delete dialog together with the record captured
                    // at view creation.
                    DeleteFragment.Show(ParentFragmentManager, this._historicData, ServtoothCore.NAV_HISTORY);
                }

                // The item is reported as handled even when the fragment is detached and no dialog
                // is shown.
                return true;
            }
            else if (itemId == Resource.Id.action_share)
            {
                if(IsAdded)
                {
                    // itemId is passed through and comes back as actionId in the callback, which
                    // is how the callback recognises that it is answering a share.
                    ChooseShareOrSaveAndHowFragment.ShowAsShareStatusOrDataSet(ParentFragmentManager, this, itemId);
                }

                return true;
            }

            return base.OnOptionsItemSelected(itemId);
        }

        /// <summary>
        /// async void: the menu handler does not wait for the XML export; the share starts after
        /// the file is written, or not at all when GetAsXMLFile returns null.
        /// </summary>
        internal override async void ChooseShareOrSaveAndHowFragmentCallBack(int actionId, ChooseShareOrSaveAndHowFragment.Choice choice)
        {
            if (actionId == Resource.Id.action_share)
            {
                if (choice == ChooseShareOrSaveAndHowFragment.Choice.SITE_STATUS)
                {
                    SetSiteDataAsShareIntent(Core.CurrentHistoricData);

                    StartShare();
                }
                else
                {
                    DataSet dataSet = Core.CurrentHistoricData.DataSet;

                    Java.IO.File dataSetFile = await Core.GetAsXMLFile(dataSet, Context);

                    if(dataSetFile != null)
                    {
                        // The file is shared as a content URI from the app's FileProvider, because
                        // Android does not let raw file paths be handed to other apps.
                        global::Android.Net.Uri uri = FileProvider.GetUriForFile(Context, "com.synelix.dorrabex.fileprovider", dataSetFile);

                        Intent shareIntent = new Intent();
                        shareIntent.SetAction(Intent.ActionSend);
                        shareIntent.PutExtra(Intent.ExtraStream, uri);

                        // The mail choice sets an email MIME type with fixed recipient and
                        // subject, DS_FREE uses plain text, and any other choice leaves the type
                        // unset.
                        if (choice == ChooseShareOrSaveAndHowFragment.Choice.DS_TO_NORNEMEX)
                        {
                            shareIntent.SetType("message/rfc822");
                            shareIntent.PutExtra(Intent.ExtraEmail, new String[] { "datasets@pump-service.example" });
                            shareIntent.PutExtra(Intent.ExtraSubject, "DorraBex data set request");
                        }
                        else if (choice == ChooseShareOrSaveAndHowFragment.Choice.DS_FREE)
                        {
                            shareIntent.SetType("text/plain");
                        }
                        
                        UpdateShareIntent(shareIntent);

                        StartShare();
                    }
                }
            }
        }

        #endregion overridden methods
    }
}
