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
    /// Array adapter showing the available servtooth devices in the connect dialog
    /// </summary>
	public class ConnectArrayAdapter : ArrayAdapter<ServtoothDevice>
    {
        private readonly int _resource;
        private ServtoothDevice _connectedDevice;
        private readonly int[] _colors;

        /// <summary>
        /// Write-only. Assigning here does not refresh existing rows; the new device only shows
        /// once the list calls GetView again.
        /// </summary>
        internal ServtoothDevice ConnectedDevice
        {
            set => _connectedDevice = value;
        }

        /// <summary>
        /// Constructor requesting an instance of the connect array adapter
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="resource">The resource to use</param>
        /// <param name="objects">The available devices</param>
        /// <param name="connectedDevice">The currently connected device</param>
		public ConnectArrayAdapter(Context context, int resource, List<ServtoothDevice> objects, ServtoothDevice connectedDevice) : base(context, resource, objects)
        {
            var core = ServtoothCore.GetInstance();
            _colors = core.GetBackgroundColorArray(Context);
            _resource = resource;
            _connectedDevice = connectedDevice;
        }

        /// <summary>
        /// Gets a view for the android list view
        /// </summary>
        /// <param name="position">The position to display</param>
        /// <param name="convertView">The convert view to use</param>
        /// <param name="parent">The parent view group</param>
        /// <returns>The adjusted view</returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var currentDevice = GetItem(position);

            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context).Inflate(_resource, parent, false);
            }

            var name = convertView.FindViewById<TextView>(Resource.Id.dataset_name);
            var description = convertView.FindViewById<TextView>(Resource.Id.dataset_description);

            var currentName = currentDevice.Name;
            // Null, empty or whitespace-only names fall back to the localized unknown label.
            if (string.IsNullOrWhiteSpace(currentName))
            {
                currentName = Context.GetString(Resource.String.unknown_drop_down);
            }
            name.Text = currentName;

            string connectedText;
            // A row reads as connected if its Uuid matches the remembered device or if the device
            // reports Connected itself. With a null _connectedDevice, only the flag decides.
            if ((_connectedDevice != null && _connectedDevice.Uuid.Equals(currentDevice.Uuid)) || currentDevice.Connected)
            {
                connectedText = Context.GetString(Resource.String.connected);
            }
            else
            {
                connectedText = Context.GetString(Resource.String.not_connected);
            }
                
            description.Text = connectedText;
            // Background alternates by row parity, so _colors must have at least two entries.
            convertView.SetBackgroundColor(new Color(_colors[position % 2]));

            return convertView;
        }
    }
}
