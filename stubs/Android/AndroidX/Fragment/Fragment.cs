// Stand-in for the Android host: AndroidX fragments (Fragment, DialogFragment, FragmentManager, FragmentTransaction, FragmentActivity),
// AndroidX.Activity.ComponentActivity and AndroidX.Lifecycle.Lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace AndroidX.Lifecycle
{
    public partial class Lifecycle : Java.Lang.Object
    {
    }
}

namespace AndroidX.Activity
{
    public partial class ComponentActivity : global::Android.App.Activity
    {
    }
}

namespace AndroidX.Fragment.App
{
    public partial class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        private FragmentManager _fragments;

        public FragmentManager SupportFragmentManager => _fragments ??= new FragmentManager(this);

        internal override void DispatchFragments(int state) => SupportFragmentManager.MoveTo(state);
    }

    // states: 0 none, 1 attached, 2 created, 3 view created (stopped), 4 started, 5 resumed
    public partial class Fragment : Java.Lang.Object
    {
        internal int State;
        internal int MaxState = 5;
        internal bool Added;
        internal int ContainerId;
        internal Android.Views.ViewGroup ContainerView;

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }
        public bool IsAdded => Added && Activity != null;
        public bool IsDetached { get; internal set; }
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.IsAttachedToWindow && View.Visibility == ViewStates.Visible;
        public FragmentManager ParentFragmentManager { get; internal set; }

        // the fragments nested in this one: they follow its state and go when it is destroyed
        public FragmentManager ChildFragmentManager => Children ??= new FragmentManager(Activity);
        internal FragmentManager Children;
        public AndroidX.Lifecycle.Lifecycle Lifecycle { get; } = new AndroidX.Lifecycle.Lifecycle();

        public string GetString(int resId) => Context.GetString(resId);

        public string GetText(int resId) => Context.GetText(resId);

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        // another app's answer never comes back to this phone
        public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivity(intent);

        // every permission is granted (answered posted)
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Host.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));
        }

        /// <summary>
        /// Always false in this stub; on Android it is true after the user has denied the
        /// permission without asking not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void RegisterForContextMenu(View view)
        {
            view.ContextMenuCreator = (menu, info) => OnCreateContextMenu(menu, view, info);
            view.ContextItemSelected = OnContextItemSelected;
        }

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
        }

        public virtual bool OnContextItemSelected(IMenuItem item) => false;
    }

    public partial class DialogFragment : Fragment
    {
        private bool _dismissed;
        private bool _viewDestroyed;

        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        /// <summary>
        /// The tag is ignored here, so the dialog fragment cannot be found again by its tag as it
        /// can on Android.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            _viewDestroyed = false;
            manager.BeginTransaction().Add(this).Commit();
        }

        public virtual void Dismiss() => Dismiss(false);

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_viewDestroyed)
            {
                Dismiss(true);
            }
        }

        private void Dismiss(bool fromOnDismiss)
        {
            if (_dismissed)
            {
                return;
            }
            _dismissed = true;
            _viewDestroyed = true;
            Dialog dialog = Dialog;
            if (dialog != null)
            {
                dialog.DismissHook = null;
                dialog.Dismiss();
                if (!fromOnDismiss)
                {
                    OnDismiss(dialog);
                }
            }
            ParentFragmentManager?.BeginTransaction().Remove(this).Commit();
        }

        // the fragment's own cancelable setting (true) is put on the dialog, whatever the builder said, as on Android
        internal void CreateDialog()
        {
            Dialog dialog = OnCreateDialog(null);
            Dialog = dialog;
            if (dialog != null)
            {
                dialog.SetCancelable(true);
                dialog.CancelHook = () => OnCancel(dialog);
                dialog.DismissHook = () => OnDismiss(dialog);
            }
        }

        internal void DestroyDialog()
        {
            _viewDestroyed = true;
            Dialog dialog = Dialog;
            if (dialog == null)
            {
                return;
            }
            dialog.CancelHook = null;
            dialog.DismissHook = null;
            dialog.Dismiss();
            if (!_dismissed)
            {
                _dismissed = true;
                OnDismiss(dialog);
            }
            Dialog = null;
        }
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _host;
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<Action> _pending = new List<Action>();
        private bool _posted;
        private int _state;

        internal FragmentManager(FragmentActivity host)
        {
            _host = host;
        }

        public bool IsDestroyed { get; private set; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        // a committed transaction runs on the next pass of the queue (or when the activity moves on), as on Android
        internal void Enqueue(Action transaction)
        {
            // A commit to a destroyed manager is silently dropped in this stub; AndroidX throws an
            // IllegalStateException for a plain commit then.
            if (IsDestroyed)
            {
                return;
            }
            _pending.Add(transaction);
            if (!_posted)
            {
                _posted = true;
                Host.Post(ExecPending);
            }
        }

        private void ExecPending()
        {
            _posted = false;
            while (_pending.Count > 0 && !IsDestroyed)
            {
                Action next = _pending[0];
                _pending.RemoveAt(0);
                next();
            }
        }

        internal void MoveTo(int state)
        {
            if (state > _state)
            {
                ExecPending();
            }
            _state = state;
            foreach (var f in _added.ToList())
            {
                MoveToState(f, Math.Min(state, f.MaxState));
            }
            if (state == 0)
            {
                IsDestroyed = true;
                _pending.Clear();
            }
        }

        internal void Add(Fragment f)
        {
            // Adding a fragment that is already added is ignored here, while AndroidX throws an
            // IllegalStateException saying the fragment is already added.
            if (f.Added || IsDestroyed)
            {
                return;
            }
            f.Added = true;
            f.ParentFragmentManager = this;
            _added.Add(f);
            MoveToState(f, Math.Min(_state, f.MaxState));
        }

        internal void Remove(Fragment f)
        {
            if (_added.Remove(f))
            {
                f.Added = false;
                MoveToState(f, 0);
            }
        }

        internal void Replace(int containerViewId, Fragment f)
        {
            foreach (var old in _added.Where(o => o.ContainerId == containerViewId && o.ContainerView == null).ToList())
            {
                Remove(old);
            }
            f.ContainerId = containerViewId;
            Add(f);
        }

        internal void SetMaxState(Fragment f, int max)
        {
            f.MaxState = max;
            if (f.Added)
            {
                MoveToState(f, Math.Min(_state, max));
            }
        }

        private void MoveToState(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case 0:
                        f.Activity = _host;
                        f.ParentFragmentManager = this;
                        f.OnAttach(_host);
                        break;
                    case 1:
                        f.OnCreate(null);
                        break;
                    case 2:
                        // Only OnCreateView runs here; AndroidX also calls OnViewCreated after it,
                        // OnStart and OnStop around the started state and OnDestroyView on the way
                        // down, none of which this stub defines or calls.
                        CreateView(f);
                        break;
                    case 3:
                        (f as DialogFragment)?.Dialog?.Show();
                        break;
                    case 4:
                        f.OnResume();
                        break;
                }
                f.State++;
                f.Children?.MoveTo(f.State);
            }
            while (f.State > target)
            {
                switch (f.State)
                {
                    case 5:
                        f.OnPause();
                        break;
                    case 4:
                        (f as DialogFragment)?.Dialog?.Hide();
                        break;
                    case 3:
                        (f as DialogFragment)?.DestroyDialog();
                        f.View?.Parent?.RemoveView(f.View);
                        f.View = null;
                        break;
                    case 2:
                        f.OnDestroy();
                        break;
                    case 1:
                        f.OnDetach();
                        f.Activity = null;
                        break;
                }
                f.State--;
                f.Children?.MoveTo(f.State);
            }
        }

        // a fragment with a container gets its view put there; a DialogFragment without one shows it in its dialog
        private void CreateView(Fragment f)
        {
            Android.Views.ViewGroup container = f.ContainerView;
            if (container == null && f.ContainerId != 0)
            {
                container = _host.FindViewById(f.ContainerId) as Android.Views.ViewGroup
                    ?? throw new InvalidOperationException($"No view found for id 0x{f.ContainerId:x} for fragment {f.GetType().Name}");
            }
            var dialogFragment = container == null ? f as DialogFragment : null;
            dialogFragment?.CreateDialog();
            f.View = f.OnCreateView(LayoutInflater.From(_host), container, null);
            if (f.View == null)
            {
                return;
            }
            if (dialogFragment?.Dialog != null)
            {
                dialogFragment.Dialog.SetContentView(f.View);
            }
            else
            {
                container?.AddView(f.View);
            }
        }
    }

    public partial class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<Action> _ops = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            fragment.ParentFragmentManager = _manager;
            _ops.Add(() => _manager.Replace(containerViewId, fragment));
            return this;
        }

        internal FragmentTransaction Add(Fragment fragment)
        {
            fragment.ParentFragmentManager = _manager;
            _ops.Add(() => _manager.Add(fragment));
            return this;
        }

        internal FragmentTransaction Remove(Fragment fragment)
        {
            _ops.Add(() => _manager.Remove(fragment));
            return this;
        }

        public int Commit()
        {
            var ops = _ops.ToList();
            _manager.Enqueue(() => ops.ForEach(op => op()));
            return -1;
        }
    }
}
