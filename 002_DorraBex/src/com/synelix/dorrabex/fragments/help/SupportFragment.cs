/*
 * Shows the static support layout as a help tab, reporting NAV_SUPPORT as its nav rule and the
 * support string as its title.
 */
using Android.Content;
using Android.Views;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.uihandler;

namespace com.synelix.dorrabex.fragments.help
{
    public class SupportFragment : ServtoothFragment, ViewPagerAdapter.IViewPagerFragmnent
    {

        public SupportFragment()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Android.OS.Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_support, container, false);

            return view;
        }

        internal override string GetTitleForPage(Context c)
        {
            return c.GetString(Resource.String.nav_support);
        }

        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_SUPPORT;
        }

        /// <summary>
        /// Factory used through ViewPagerAdapter.IViewPagerFragmnent to get a fresh copy of this
        /// page.
        /// </summary>
        public ServtoothFragment GetNewInstance()
        {
            return new SupportFragment();
        }
    }
}
