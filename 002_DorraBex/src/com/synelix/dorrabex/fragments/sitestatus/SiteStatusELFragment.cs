/*
 * Lists the events from a site's real-time data in a ListView, using current site data or historic
 * data depending on AsSiteStatus, and shows an empty-state element when there are none. One
 * adapter is kept across refreshes and refilled in place. OnPause drops it, so the next Init
 * builds a new adapter and attaches it to the list view found then.
 */
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Widget;

using com.synelix.dorrabex.core;
using com.synelix.dorrabex.uihandler;

using DorraBex.objects;

namespace com.synelix.dorrabex.fragments.sitestatus
{
    public class SiteStatusELFragment : ServtoothFragment, ViewPagerAdapter.IViewPagerFragmnent
    {

        // variables
        bool _asSiteStatus;
        /// <summary>
        /// Null until the first non-empty list is shown, and again after each pause.
        /// </summary>
        InciventListAdapter _inciventListAdapter;

        internal bool AsSiteStatus {
            get {
                return _asSiteStatus;
            }
            set {
                _asSiteStatus = value;
            }
        }

        // constructor

        public SiteStatusELFragment ()
                    : base ()
        {
            // Live site status is the default; history pages must set AsSiteStatus to false.
            _asSiteStatus = true;
        }

        // create callbacks

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate (Resource.Layout.Fab_Site_Status_EL, container, false);

            Init (view);

            return view;
        }

        // overriden callbacks

        public override void OnPause ()
        {
            base.OnPause ();

            // The next Init then creates a new adapter and sets it on the current list view
            // instead of refilling the old one.
            _inciventListAdapter = null;
        }

        // init callbacks

        void Init (View view)
        {

            SiteData initialData;
            if (_asSiteStatus) {
                initialData = Core.CurrentSiteData;
            } else {
                initialData = Core.CurrentHistoricData;
            }

            // With no data, the view is left unchanged.
            if (initialData != null) {

                var eventList = initialData.RealTimeData.EventList;

                // A null or empty list swaps in the empty placeholder and returns without touching
                // the adapter.
                if ((eventList == null) || (eventList.Count == 0)) {
                    HideElement (view, Resource.Id.fab_siteStatus_el_eventList);
                    ShowElement (view, Resource.Id.fab_siteStatus_el_eventListEmpty);
                    return;
                }

                ShowElement (view, Resource.Id.fab_siteStatus_el_eventList);
                HideElement (view, Resource.Id.fab_siteStatus_el_eventListEmpty);

                ListView listView = (ListView)view.FindViewById (Resource.Id.fab_siteStatus_el_eventList);
                // The first fill creates the adapter with the row layout. Later refreshes clear
                // it, add all events and notify, so the attached list redraws with the same
                // adapter.
                if (_inciventListAdapter == null) {
                    _inciventListAdapter = new InciventListAdapter (view.Context, Resource.Layout.Fab_Site_Status_EL_Row, eventList);
                    listView.Adapter = _inciventListAdapter;
                } else {
                    _inciventListAdapter.Clear ();
                    _inciventListAdapter.AddAll (eventList);
                    _inciventListAdapter.NotifyDataSetChanged ();
                }

            }

        }

        internal override void RefreshView ()
        {
            // Refreshes only while visible, re-reading the event list from Core.
            if (IsVisible) {
                Init (View);
            }
        }

        internal override string GetTitleForPage (Context c)
        {
            return c.GetString (Resource.String.siteStatus_title_ereignisse);
        }

        internal override int GetNavRuleOfPage ()
        {
            // The navigation rule follows the same live or historic mode as the data source.
            if (AsSiteStatus) {
                return ServtoothCore.NAV_SITE_STATUS;
            } else {
                return ServtoothCore.NAV_HISTORY_DETAIL;
            }
        }

        #region IViewPagerFragmnent implementation
        public virtual ServtoothFragment GetNewInstance ()
        {
            // The new instance starts in site-status mode; AsSiteStatus is not copied.
            return new SiteStatusELFragment ();
        }
        #endregion

    }
}
