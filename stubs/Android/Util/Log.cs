// Stand-in for the Android host: Android.Util.Log writes to standard error.
namespace Android.Util
{
    public static partial class Log
    {
        public static int Debug(string tag, string msg) { System.Console.Error.WriteLine($"D/{tag}: {msg}"); return 0; }
    }
}
