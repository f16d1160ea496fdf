// Stand-in for the Android host: Android.App.Service, the manifest attributes and Result.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract partial class Service : ContextWrapper
    {
        protected Service() : base(null)
        {
        }

        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        /// <summary>
        /// Theme is the only setting this stub's ActivityAttribute carries; the Xamarin attribute
        /// also has Label, MainLauncher and more.
        /// </summary>
        public string Theme { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }
}
