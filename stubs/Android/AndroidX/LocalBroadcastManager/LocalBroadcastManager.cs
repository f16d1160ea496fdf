// Stand-in for the Android host: AndroidX LocalBroadcastManager, delivering intents by action on the UI thread.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace AndroidX.LocalBroadcastManager.Content
{
    public sealed partial class LocalBroadcastManager : Java.Lang.Object
    {
        private static LocalBroadcastManager _instance;

        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();

        private LocalBroadcastManager()
        {
        }

        public static LocalBroadcastManager GetInstance(Context context)
        {
            lock (typeof(LocalBroadcastManager))
            {
                return _instance ??= new LocalBroadcastManager();
            }
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers) _receivers.Add((receiver, filter));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers) _receivers.RemoveAll(r => r.Receiver == receiver);
        }

        // the receivers registered for the action now get it on the UI thread, unless unregistered before
        public bool SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter)> targets;
            lock (_receivers)
            {
                // Only the action is matched. The real manager also checks the filter's data type,
                // scheme and categories.
                targets = _receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            }
            if (targets.Count > 0)
            {
                Host.Post(() =>
                {
                    foreach (var target in targets)
                    {
                        bool registered;
                        lock (_receivers) registered = _receivers.Contains(target);
                        if (registered)
                        {
                            target.Receiver.OnReceive(Host.AppContext, intent);
                        }
                    }
                });
            }
            return targets.Count > 0;
        }

        internal static void ResetAll()
        {
            lock (typeof(LocalBroadcastManager)) _instance = null;
        }
    }
}
