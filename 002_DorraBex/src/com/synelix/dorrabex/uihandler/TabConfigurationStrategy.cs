using Android.Runtime;
using Google.Android.Material.Tabs;

namespace com.synelix.dorrabex.uihandler
{
    /// <summary>
    /// Tab strategy to configure the tabs of the main view
    /// </summary>
	public class TabConfigurationStrategy : Java.Lang.Object, TabLayoutMediator.ITabConfigurationStrategy
    {

        private readonly ViewPagerAdapter _adapter;

        /// <summary>
        /// Constructor requesting an instance
        /// </summary>
        /// <param name="adapter">The view pager adapter</param>
        public TabConfigurationStrategy(ViewPagerAdapter adapter)
        {
            _adapter = adapter;
        }

        /// <summary>
        /// Configures a tab at a given position with the correct label
        /// </summary>
        /// <param name="tab">The tab to configure</param>
        /// <param name="position">The position of the tab</param>
        public void OnConfigureTab(TabLayout.Tab tab, int position)
        {
            // The title is looked up by position in the adapter's list. Every page therefore needs
            // a title added through AddFragment, or the index is out of range.
            tab.SetText(_adapter.GetPageTitleFormatted(position));
        }
	}
}
