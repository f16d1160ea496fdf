/*
 * Reuses the site-status data-set page as a history tab, differing only in setting AsSiteStatus to
 * false in the constructor; GetNewInstance returns another instance of this same type.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.fragments.sitestatus;
using com.synelix.dorrabex.uihandler;

namespace com.synelix.dorrabex.fragments.history
{
    public class HistoryDSFragment : SiteStatusDSFragment, ViewPagerAdapter.IViewPagerFragmnent
    {
        public HistoryDSFragment() : base()
        {
            this.AsSiteStatus = false;
        }

        public override ServtoothFragment GetNewInstance()
        {
            return new HistoryDSFragment();
        }
    }
}
