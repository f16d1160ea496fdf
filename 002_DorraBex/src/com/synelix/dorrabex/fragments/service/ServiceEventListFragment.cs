/*
 * Lists the current site's real-time events in the service area by pointing the base list's
 * InciventList at the event list, once at construction and again on every refresh.
 */
using Android.Content;
using com.synelix.dorrabex.core;
using Activity = Android.App.Activity;
using String = System.String;

namespace com.synelix.dorrabex.fragments.service;

public class ServiceEventListFragment : ServiceListsFragment
{
    public ServiceEventListFragment() : base(false)
    {
        InciventList = Core!.CurrentSiteData!.RealTimeData.EventList;
    }

    internal override void RefreshView()
    {
        // The list is re-read on the UI thread just before the base redraw, so each redraw uses
        // the event list held by the current site data at that moment.
        Activity!.RunOnUiThread(() =>
        {
            InciventList = Core!.CurrentSiteData!.RealTimeData.EventList;
            base.RefreshView();
        });
    }

    internal override int GetNavRuleOfPage()
    {
        return ServtoothCore.NAV_SERVICE_EVENT_DETAIL;
    }

    internal override string GetTitleForPage(Context c) => c.GetString(Resource.String.TabTitle_Events)!;
}
