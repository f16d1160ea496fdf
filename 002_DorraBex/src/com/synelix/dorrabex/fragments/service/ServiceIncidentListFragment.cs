/*
 * Incident variant of the service list page. It passes true to select incident commands and takes
 * the incident list from the current site data, both when created and on every refresh.
 */
using System;
using System.Text;
using com.synelix.dorrabex.core;
using Activity = Android.App.Activity;

namespace com.synelix.dorrabex.fragments.service
{
    public class ServiceIncidentListFragment : ServiceListsFragment {
        public ServiceIncidentListFragment() : base (true) {
            InciventList = Core.CurrentSiteData.RealTimeData.IncidentList;
        }

        internal override void RefreshView()
        {
            // The list is fetched again before the base rebuild, so the page shows the incidents
            // of the latest reading. This runs on the UI thread because the base touches views.
            Activity.RunOnUiThread(() => {
                InciventList = Core.CurrentSiteData.RealTimeData.IncidentList;
                base.RefreshView();
            });
        }

        internal override int GetNavRuleOfPage ()
        {
            return ServtoothCore.NAV_SERVICE_INCIDENT_DETAIL;
        }

        internal override string GetTitleForPage (Android.Content.Context c)
        {
            return c.GetString (Resource.String.page_label_incidents);
        }

    }
}
