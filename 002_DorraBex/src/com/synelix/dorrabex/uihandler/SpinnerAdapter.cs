using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;

namespace com.synelix.dorrabex.uihandler
{
    /// <summary>
    /// Adapter for spinner
    /// </summary>
	public class SpinnerAdapter : ArrayAdapter<string>
    {

        private readonly int _itemResource;

        /// <summary>
        /// Constructor requesting a new instance of the adapter
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="objects">The objects to display</param>
        public SpinnerAdapter(Context context, List<string> objects) : this(context, Resource.Layout.app_action_bar_spinner_item, objects) {}

        /// <summary>
        /// Constructor requesting a new instance of the adapter with a custom item resource
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="itemResource">The item resource to use</param>
        /// <param name="objects">The objects to display</param>
		public SpinnerAdapter(Context context, int itemResource, List<string> objects) : base(context, itemResource, objects) 
        {
            _itemResource = itemResource;
        }

        /// <summary>
        /// Should adjust the element at a given position. Resets the dataset name if the position equals the overall count.
        /// Mostly unused now as we do not enable the empty selction afterwards
        /// </summary>
        /// <param name="position">The position of the item</param>
        /// <param name="convertView">The convert view</param>
        /// <param name="parent">The parent</param>
        /// <returns>The view for the element at the given position</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            string selection;
            // Positions at or past Count have no backing item. The localized empty placeholder is
            // shown instead of calling GetItem with an out-of-range index.
            if (position < Count)
            {
                selection = GetItem(position);
            } else
            {
                selection = Context.GetString(Resource.String.empty_placeholder);
            }
            
            // Only the closed view reuses recycled rows; its text is always overwritten.
            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context).Inflate(_itemResource, parent, false);
            }

            var text = convertView.FindViewById<TextView>(Resource.Id.action_bar_spinner_text);
            text.Text = selection;
            return convertView;
        }

        /// <summary>
        /// Gets the dropdown list item for the given position
        /// </summary>
        /// <param name="position">The position of the item</param>
        /// <param name="convertView">The convert view</param>
        /// <param name="parent">The parent resource</param>
        /// <returns>The view of the dropdown list item</returns>
        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            // The dark grey color state list is applied to each dropdown entry's text.
            var textColors = ContextCompat.GetColorStateList(Context, Resource.Color.dark_grey);

            string selection;
            if (position < Count)
            {
                selection = GetItem(position);
            } else
            {
                selection = Context.GetString(Resource.String.empty_placeholder);
            }
            
            // Dropdown rows are always inflated from the fixed dropdown layout, whatever item
            // resource the constructor received. The spacer is made visible only there.
            convertView = LayoutInflater.From(Context).Inflate(Resource.Layout.app_action_bar_spinner_dropdown_item, parent, false);

            var text = convertView.FindViewById<TextView>(Resource.Id.action_bar_spinner_text);
            var space = convertView.FindViewById<Space>(Resource.Id.action_bar_spinner_dropdown_visibility);
            text.Text = selection;
            text.SetTextColor(textColors);
            space.Visibility = ViewStates.Visible;
            return convertView;
        }
	}
}
