using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.helper;
using DorraBex.objects;

namespace com.synelix.dorrabex.uihandler
{
    /// <summary>
    /// Array adapter for the historic data list
    /// </summary>
	public class HistoryArrayAdapter : ArrayAdapter<HistoricData>
    {
        private readonly int _resource;
        private readonly int[] _colors;
        /// <summary>
        /// Created once per adapter and reused for every row's date text.
        /// </summary>
        private StringifyHelper _stringifyHelper;

        /// <summary>
        /// Constructor requesting a new instance of the history array adapter
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="resource">The resource to use</param>
        /// <param name="objects">The objects to show</param>
		public HistoryArrayAdapter(Context context, int resource, List<HistoricData> objects) : base(context, resource, objects)
        {
            var core = ServtoothCore.GetInstance();
            _colors = core.GetBackgroundColorArray(Context);
            _resource = resource;
            _stringifyHelper = new StringifyHelper();
        }

        /// <summary>
        /// Gets the view for an item at a given position
        /// </summary>
        /// <param name="position">The position to be visualized</param>
        /// <param name="convertView">The convert view to use</param>
        /// <param name="parent">The parent view group</param>
        /// <returns>The view for the historic data entry</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var currentHistoricData = GetItem(position);

            // A recycled row is reused when present; both text fields are rewritten each time, so
            // stale values do not survive.
            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context).Inflate(_resource, parent, false);
            }

            var text = convertView.FindViewById<TextView>(Resource.Id.dataset_name);
            var description = convertView.FindViewById<TextView>(Resource.Id.dataset_description);

            text.Text = currentHistoricData.Name;
            // The pattern comes from the localized long_date string, so each language controls how
            // SavedOn is rendered.
            var formatString = Context.GetString(Resource.String.long_date);
            description.Text = _stringifyHelper.GetDateForUI(formatString, currentHistoricData.SavedOn, Context);
            // Background alternates by row parity, which needs at least two colors.
            convertView.SetBackgroundColor(new Color(_colors[position % 2]));

            return convertView;
        }
    }
}
