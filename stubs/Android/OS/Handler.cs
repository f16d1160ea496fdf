// Stand-in for the Android host: Android.OS threading (Handler, Looper, AsyncTask) on Host's UI queue.
using System;
using System.Threading.Tasks;
using Android.StandIn;

namespace Android.OS
{
    public sealed partial class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public partial class Handler : Java.Lang.Object
    {
        /// <summary>
        /// The looper is ignored here, unlike Android: every post goes through Host, whatever
        /// looper is given.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            Host.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Host.PostDelayed(action, delayMillis);
            return true;
        }

        public void RemoveCallbacks(Action action) => Host.RemoveCallbacks(action);
    }

    public abstract partial class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        public bool IsCancelled { get; private set; }

        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPreExecute()
        {
        }

        protected virtual void OnPostExecute(TResult result)
        {
        }

        protected virtual void OnProgressUpdate(params TProgress[] values)
        {
        }

        // OnPreExecute at once, the work on the pool, OnPostExecute posted to the UI thread
        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            OnPreExecute();
            Host.BeginWork();
            Task.Run(() =>
            {
                try
                {
                    TResult result = RunInBackground(@params);
                    Host.Post(() => OnPostExecute(result));
                }
                catch (Exception e)
                {
                    // A failure is posted back as an exception here; on Android it is thrown on
                    // the worker thread.
                    Host.Post(() => throw new InvalidOperationException("AsyncTask failed", e));
                }
                finally
                {
                    Host.EndWork();
                }
            });
            return this;
        }
    }
}
