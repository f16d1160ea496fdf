// Stand-in for the Android host: Android.Runtime binding helpers.
using System;

namespace Android.Runtime
{
    public partial interface IJavaObject : IDisposable
    {
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed partial class GeneratedEnumAttribute : Attribute
    {
    }
}
