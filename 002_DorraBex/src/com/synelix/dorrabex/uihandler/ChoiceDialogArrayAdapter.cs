using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;

namespace com.synelix.dorrabex.uihandler
{
    /// <summary>
    /// Array adapter displaying a selectable list of given strings
    /// </summary>
	public class ChoiceDialogArrayAdapter : ArrayAdapter<string>
    {
        private readonly int _resource;
        private readonly int[] _colors;

        /// <summary>
        /// Constructor requesting a new instance of the adapter
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="resource">The resource to use for the adapter</param>
        /// <param name="choices">The choices to display</param>
		public ChoiceDialogArrayAdapter(Context context, int resource, string[] choices) : base(context, resource, choices)
        {
            // Row colors are read once at construction. GetView indexes this array with position %
            // 2, so it must hold at least two entries.
            var core = ServtoothCore.GetInstance();
            _colors = core.GetBackgroundColorArray(Context);
            _resource = resource;
        }

        /// <summary>
        /// Builds the view for a single element, including the string at the given position
        /// </summary>
        /// <param name="position">The position to use</param>
        /// <param name="convertView">The convert view</param>
        /// <param name="parent">The parent view</param>
        /// <returns>The view for the item at the given position</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var currentChoice = GetItem(position);

            // Only inflate when the list has no recycled row to hand back. Text and background are
            // always overwritten below, so nothing stale survives reuse.
            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context).Inflate(_resource, parent, false);
            }

            var text = convertView.FindViewById<TextView>(Resource.Id.dataset_name);
            text.Text = currentChoice;
            // Even rows take _colors[0] and odd rows take _colors[1]; position 3 gives index 1.
            convertView.SetBackgroundColor(new Color(_colors[position % 2]));

            return convertView;
        }
	}
}
