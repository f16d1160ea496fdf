/*
 * Shows the static imprint layout as a help tab, reporting NAV_IMPRINT as its nav rule and the
 * imprint string as its title.
 */
using System;
using AndroidX.Fragment.App;
using Android.Content;
using Android.OS;
using Android.Views;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.uihandler;

namespace com.synelix.dorrabex.fragments.help
{
    public class ImprintFragment : ServtoothFragment, ViewPagerAdapter.IViewPagerFragmnent
    {

        public ImprintFragment()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_imprint, container, false);
            
            return view;
        }

        internal override string GetTitleForPage(Context c)
        {
            return c.GetString(Resource.String.nav_imprint);
        }

        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_IMPRINT;
        }
        
        /// <summary>
        /// Factory used through ViewPagerAdapter.IViewPagerFragmnent to get a fresh copy of this
        /// page.
        /// </summary>
        public ServtoothFragment GetNewInstance()
        {
            return new ImprintFragment();
        }
    }
}
