using System.Collections.Generic;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Adapter;
using com.synelix.dorrabex.core;
using Java.Lang;
using Exception = System.Exception;

namespace com.synelix.dorrabex.uihandler
{
    /// <summary>
    /// Adapter for the view pager containing servtooth fragments
    /// </summary>
	public class ViewPagerAdapter : FragmentStateAdapter
    {
        /// <summary>
        /// Contract for fragments to register in the adapter
        /// </summary>
        public interface IViewPagerFragmnent
        {
            /// <summary>
            /// Should return a new instance of the fragment
            /// </summary>
            /// <returns>An instance of the fragment</returns>
            ServtoothFragment GetNewInstance();
        }

        /// <summary>
        /// Fragments and titles are parallel lists. AddFragment is the only place that appends,
        /// keeping index i of both on the same page.
        /// </summary>
        private readonly List<IViewPagerFragmnent> _mFragmentList = new List<IViewPagerFragmnent>();
        private readonly List<string> _mFragmentTitleList = new List<string>();

        /// <summary>
        /// The count of fragments the adapter holds
        /// </summary>
        public override int ItemCount => _mFragmentList == null ? 0 : _mFragmentList.Count;

        /// <summary>
        /// Constructor requesting a new instance of the tab adapter
        /// </summary>
        /// <param name="manager">The fragment manager</param>
        /// <param name="fragment">The root fragment</param>
		public ViewPagerAdapter(FragmentManager manager, Fragment fragment) : base(manager, fragment.Lifecycle) { }

        /// <summary>
        /// Adds a fragment along with it's title to the adapter
        /// </summary>
        /// <param name="fragment">The fragment to be added</param>
        /// <param name="title">The title of the tab</param>
        internal void AddFragment(IViewPagerFragmnent fragment, string title)
        {
            _mFragmentList.Add(fragment);
            _mFragmentTitleList.Add(title);
        }

        /// <summary>
        /// Retreives the fragment at a certain position
        /// </summary>
        /// <param name="pos">The position of the fragment</param>
        /// <returns>Either null or the response</returns>
        internal ServtoothFragment GetFragmentAt(int pos)
        {
            // Out-of-range positions return null instead of throwing. An entry that is not a
            // ServtoothFragment also yields null.
            if (pos < 0 || _mFragmentList.Count <= pos)
                return null;

            return _mFragmentList[pos] as ServtoothFragment;
        }

        /// <summary>
        /// Creates a fragment at the given position. This will replace the old fragment with a new instance for the position
        /// </summary>
        /// <param name="position">The position of the fragment</param>
        /// <returns>The newly created fragment</returns>
        public override Fragment CreateFragment(int position)
        {
            // The registered entry acts as a factory and is then replaced by the instance it
            // created, so the next call for this position asks that instance for a fresh one.
            // GetNewInstance must return an IViewPagerFragmnent; otherwise the as-cast stores null
            // and the next CreateFragment here throws NullReferenceException.
            var fragment = _mFragmentList[position].GetNewInstance();
            _mFragmentList[position] = fragment as IViewPagerFragmnent;
            return fragment;
        }

        /// <summary>
        /// Gets the formatted page title at a given position
        /// </summary>
        /// <param name="position">The position of the retreived title</param>
        /// <returns>The title of the tab</returns>
        public string GetPageTitleFormatted(int position)
        {
            return _mFragmentTitleList[position];
        }
    }

}
