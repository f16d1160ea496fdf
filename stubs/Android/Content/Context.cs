// Stand-in for the Android host: Android.Content.Context, the app's view of the phone (resources, files, services, broadcasts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string ConnectivityService = "connectivity";
        public const string PowerService = "power";
        public const string LocationService = "location";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";

        private static readonly Dictionary<Type, BoundService> _services = new Dictionary<Type, BoundService>();
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();
        private static readonly Dictionary<string, Java.Lang.Object> _systemServices = new Dictionary<string, Java.Lang.Object>();

        private Resources _resources;

        internal Context(Resources resources)
        {
            _resources = resources;
        }

        internal Context()
        {
        }

        public virtual Resources Resources => _resources ??= new Resources(new Configuration());
        public AssetManager Assets => Resources.Assets;
        public virtual string PackageName => Host.PackageName;
        public PackageManager PackageManager => PackageManager.Instance;
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.IO.File FilesDir
        {
            get
            {
                string dir = Path.Combine(Host.DataDir, "files");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public string GetText(int resId) => Resources.GetText(resId);
        public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public Context CreateConfigurationContext(Configuration overrideConfiguration) => new Context(new Resources(new Configuration(overrideConfiguration)));

        /// <summary>
        /// Every permission is reported as granted, where Android checks what the app was actually
        /// given.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return Android.Views.LayoutInflater.From(this);
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
            }
            lock (_systemServices)
            {
                if (!_systemServices.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        BluetoothService => new BluetoothManager(),
                        ConnectivityService => new ConnectivityManager(),
                        PowerService => new PowerManager(),
                        LocationService => new LocationManager(),
                        _ => null,
                    };
                    _systemServices[name] = service;
                }
                return service;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                Host.LaunchActivity(intent);
            }
            else
            {
                Host.ExternalIntents.Add(intent);
            }
        }

        // the service is created by class, once, and handed to every connection (posted, as Android does)
        public bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            // The flags are not read, so the service is created even without Bind.AutoCreate,
            // which Android needs before it creates a service.
            Type type = service.ComponentType;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                return false;
            }
            lock (_services)
            {
                if (!_services.TryGetValue(type, out var bound))
                {
                    _services[type] = bound = new BoundService();
                }
                bound.Connections.Add(conn);
            }
            Host.Post(() =>
            {
                BoundService bound;
                lock (_services)
                {
                    if (!_services.TryGetValue(type, out bound) || !bound.Connections.Contains(conn))
                    {
                        return;
                    }
                }
                if (bound.Service == null)
                {
                    bound.Service = (Service)Activator.CreateInstance(type);
                    bound.Service.AttachBaseContextInternal(Host.AppContext);
                    bound.Service.OnCreate();
                    bound.Binder = bound.Service.OnBind(service);
                }
                conn.OnServiceConnected(service.Component, bound.Binder);
            });
            return true;
        }

        /// <summary>
        /// An unknown connection is ignored silently, where Android throws
        /// IllegalArgumentException. The last unbind goes straight to OnDestroy, without the
        /// OnUnbind call that Android makes first.
        /// </summary>
        public void UnbindService(IServiceConnection conn)
        {
            Service toDestroy = null;
            lock (_services)
            {
                foreach (var entry in _services.ToList())
                {
                    if (entry.Value.Connections.Remove(conn) && entry.Value.Connections.Count == 0)
                    {
                        _services.Remove(entry.Key);
                        toDestroy = entry.Value.Service;
                    }
                }
            }
            toDestroy?.OnDestroy();
        }

        /// <summary>
        /// This always returns null, where Android returns the current sticky broadcast that
        /// matches the filter, if there is one.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
            {
                _receivers.Add((receiver, filter));
            }
            return null;
        }

        /// <summary>
        /// A receiver that was never registered is ignored, where Android throws
        /// IllegalArgumentException.
        /// </summary>
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                _receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        // a system broadcast (bond state, ...) to the receivers registered with RegisterReceiver, posted
        internal static void SendSystemBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (_receivers)
            {
                targets = _receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            }
            foreach (var receiver in targets)
            {
                Host.Post(() =>
                {
                    lock (_receivers)
                    {
                        if (!_receivers.Any(r => r.Receiver == receiver))
                        {
                            return;
                        }
                    }
                    receiver.OnReceive(Host.AppContext, intent);
                });
            }
        }

        internal static void ResetRegistries()
        {
            lock (_services) _services.Clear();
            lock (_receivers) _receivers.Clear();
            lock (_systemServices) _systemServices.Clear();
        }

        private sealed class BoundService
        {
            internal readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
            internal Service Service;
            internal IBinder Binder;
        }
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper(Context @base)
        {
            BaseContext = @base;
        }

        public Context BaseContext { get; private set; }

        public override Resources Resources => BaseContext != null ? BaseContext.Resources : base.Resources;

        protected virtual void AttachBaseContext(Context @base)
        {
            BaseContext = @base;
        }

        internal void AttachBaseContextInternal(Context @base) => AttachBaseContext(@base);
    }
}
