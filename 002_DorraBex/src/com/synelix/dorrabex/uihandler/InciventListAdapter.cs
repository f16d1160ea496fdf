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
    /// Array adapter for the incivents list
    /// </summary>
	public class InciventListAdapter : ArrayAdapter<Incivent>
    {
        private readonly int[] _colors;
        private readonly int _resource;
        private readonly StringifyHelper _stringifyHelper;

        /// <summary>
        /// Constructor requesting a new instance if the incivent list adapter
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="resource">The resource to use</param>
        /// <param name="objects">The objects to show</param>
		public InciventListAdapter(Context context, int resource, List<Incivent> objects) : base(context, resource, objects)
        {
            var core = ServtoothCore.GetInstance();
            _colors = core.GetBackgroundColorArray(Context);
            _stringifyHelper = new StringifyHelper();
            _resource = resource;
        }

        /// <summary>
        /// Gets a view for an incivent at the given position
        /// </summary>
        /// <param name="position">The position to be visualized</param>
        /// <param name="convertView">The convert view to use</param>
        /// <param name="parent">The parent view</param>
        /// <returns>The incivent view</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var incivent = GetItem(position);
            // A new row is always inflated. This matters below: the reduced alpha of acknowledged
            // entries can never carry over into an unacknowledged row.
            convertView = LayoutInflater.From(Context).Inflate(_resource, parent, false);

            var message = (TextView)convertView.FindViewById(Resource.Id.text);
            var timestamp = (TextView)convertView.FindViewById(Resource.Id.timestamp);

            message.Text = _stringifyHelper.GetInciventText(Context, incivent);

            var defaultDate = new System.DateTime();
            if (defaultDate.Equals(incivent.Date))
            {
                timestamp.Text = Context.GetText(Resource.String.todo);
            }
            else
            {
                timestamp.Text = _stringifyHelper.GetDateForUI(Context.GetString(Resource.String.short_date), incivent.Date, Context);
            }

            // Only the message fades to 40% opacity; the timestamp and background keep full
            // strength.
            if (incivent.Acknowledged)
            {
                message.Alpha = 0.4f;
            }

            // Row parity picks between the first two background colors.
            convertView.SetBackgroundColor(new Color(_colors[position % 2]));

            return convertView;
        }
	}
}
