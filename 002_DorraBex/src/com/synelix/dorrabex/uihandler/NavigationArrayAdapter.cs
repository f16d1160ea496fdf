using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;

namespace com.synelix.dorrabex.uihandler
{
    /// <summary>
    /// The array adapter for the navigation view at the bottom
    /// </summary>
	public class NavigationArrayAdapter : ArrayAdapter<int>
	{
		private readonly ServtoothCore _core;
		private readonly int _resource;
        private readonly bool _useSmallIcons;
        private readonly int _tileSize;

        /// <summary>
        /// Defaults to 0, so the first tile is highlighted until Selected is assigned. Assigning it
        /// does not redraw rows by itself.
        /// </summary>
        private int _selected;

		internal int Selected
		{
			set => _selected = value;
		}
        
		/// <summary>
		/// Constructor requesting an instance of the adapter
		/// </summary>
		/// <param name="context">The context</param>
		/// <param name="resource">The resource to use</param>
		/// <param name="navCases">The navigation cases to display</param>
		/// <param name="useSmallIcons">Indicates if small icons should be used or not</param>
		public NavigationArrayAdapter(Context context, int resource, List<int> navCases, bool useSmallIcons) : this(context, resource, navCases, useSmallIcons, -1) {}

        /// <summary>
        /// Constructor requesting an instance of the adapter
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="resource">The resource to use</param>
        /// <param name="navCases">The navigation cases to display</param>
        /// <param name="useSmallIcons">Indicates if small icons should be used or not</param>
        /// <param name="tileSize">The tile size to use</param>
        public NavigationArrayAdapter(Context context, int resource, List<int> navCases, bool useSmallIcons, int tileSize) : base(context, resource, navCases)
        {
            _core = ServtoothCore.GetInstance();
            _resource = resource;
            _useSmallIcons = useSmallIcons;
            // The short constructor passes -1 here. Any value not above zero leaves the tile size
            // to the layout.
            _tileSize = tileSize;
        }

        public override View GetView(int position, View convertView, ViewGroup parent) 
	    {
	        var itemCase = GetItem(position);
	        var title = _core.GetTitleForNavCase(itemCase, Context);
		    
		    if (convertView == null) 
		    {
		        convertView = LayoutInflater.From(Context).Inflate(_resource, parent, false);
		    }

		    var icon = convertView.FindViewById<ImageView>(Resource.Id.nav_view_item_icon);
		    var name = convertView.FindViewById<TextView>(Resource.Id.nav_view_item_title);

            // In small-icon mode, the selected tile gets the highlighted icon and all others get
            // the black one. Big-icon mode has no selection state.
            if (_useSmallIcons)
            {
                if (_selected == position)
                {
                    icon.SetImageResource(_core.GetSmallIconForNavCase(itemCase));
                } else
                {
                    icon.SetImageResource(_core.GetBlackIconForNavCase(itemCase));
                }
            } else
            {
                icon.SetImageResource(_core.GetBigIconForNavCase(itemCase));
                // Truncation to one line is only set in big-icon mode. Recycled rows keep a
                // consistent mode because _useSmallIcons is fixed for the adapter's lifetime.
                name.Ellipsize = TextUtils.TruncateAt.End;
                name.SetSingleLine(true);
            }
            
		    name.Text = title;

            // Only the width-aware layout is resized. nav_root is forced square at _tileSize
            // pixels, e.g. 120 gives a 120 by 120 tile.
            if (_resource == Resource.Layout.action_list_item_layout_with_width && _tileSize > 0)
            {
                var tile = convertView.FindViewById<RelativeLayout>(Resource.Id.nav_root);
                var layoutParams = tile.LayoutParameters;
                layoutParams.Width = _tileSize;
                layoutParams.Height = _tileSize;
                tile.LayoutParameters = layoutParams;
            }

		    return convertView;
	    }
	}
}
