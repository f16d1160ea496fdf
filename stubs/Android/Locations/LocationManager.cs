// Stand-in for the Android host: Android.Locations, location is switched on.
namespace Android.Locations
{
    public sealed partial class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public bool IsLocationEnabled => true;

        public bool IsProviderEnabled(string provider) => true;
    }
}
