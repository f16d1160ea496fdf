using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;
using DorraBex.objects;

namespace com.synelix.dorrabex.uihandler
{
    /// <summary>
    /// Array adapter for the dataset list view
    /// </summary>
	public class DataSetArrayAdapter : ArrayAdapter<DataSet>
    {
        private readonly int _resource;
        private readonly int[] _colors;

        /// <summary>
        /// Constructor requesting a new instance of the data set adapter
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="resource">The resource to use</param>
        /// <param name="objects">The objects to show</param>
		public DataSetArrayAdapter(Context context, int resource, List<DataSet> objects) : base(context, resource, objects)
        {
            var core = ServtoothCore.GetInstance();
            _colors = core.GetBackgroundColorArray(Context);
            _resource = resource;
        }

        /// <summary>
        /// Gets a view for a given list item
        /// </summary>
        /// <param name="position">The position of the item</param>
        /// <param name="convertView">The convert view to use</param>
        /// <param name="parent">The view's parent view group</param>
        /// <returns>The view for the list item</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var dataSet = GetItem(position);
            // convertView is ignored and a new row is inflated on every call, so no text from a
            // previously shown data set can remain on it.
            convertView = LayoutInflater.From(Context).Inflate(_resource, parent, false);

            var name = convertView.FindViewById<TextView>(Resource.Id.data_set_name);
            var description = convertView.FindViewById<TextView>(Resource.Id.data_set_description);
            var origin = convertView.FindViewById<TextView>(Resource.Id.data_set_origin);

            name.Text = dataSet.DataSetName;

            // Null, empty or whitespace-only descriptions show a dash placeholder instead of a
            // blank field.
            if (!string.IsNullOrWhiteSpace(dataSet.DataSetDescription))
            {
                description.Text = dataSet.DataSetDescription;
            } else
            {
                description.Text = "- - -";
            }

            string originText;
            // Online data sets get the online label; every other data set is labelled custom.
            if (dataSet.OnlineDataSet)
            {
                originText = Context.GetString(Resource.String.online);
            }
            else
            {
                originText = Context.GetString(Resource.String.custom);
            }
                
            origin.Text = originText;

            // Row parity picks the background: position 0 uses _colors[0], position 1 _colors[1],
            // position 2 _colors[0] again.
            convertView.SetBackgroundColor(new Color(_colors[position % 2]));

            return convertView;
        }
    }
}
