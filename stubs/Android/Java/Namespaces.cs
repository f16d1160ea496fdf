// Stand-in for the Android host: namespaces the app imports without using a type of them.
namespace Java.Interop
{
    internal static class Namespace
    {
    }
}

namespace Java.Nio
{
    internal static class Namespace
    {
    }
}

namespace Java.Util.Functions
{
    internal static class Namespace
    {
    }
}

namespace Android.Media
{
    internal static class Namespace
    {
    }
}
