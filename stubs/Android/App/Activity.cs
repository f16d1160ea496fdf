// Stand-in for the Android host: Android.App.Activity, its life cycle, content view, title and options menu.
using System;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public partial class Activity : ContextThemeWrapper
    {
        private string _title;
        private bool _postCreated;
        private bool _menuPosted;

        public Activity()
        {
            Decor = new FrameLayout(this) { Id = 0x01020002 };
            OptionsMenu = new StandInMenu(this, OnOptionsItemSelected);
        }

        // stand-in: the window's content root (android:id/content) and the options menu as last created and prepared
        public FrameLayout Decor { get; }
        public IMenu OptionsMenu { get; }

        // 0 new, 1 created, 2 started, 3 resumed
        internal int Stage { get; private set; }
        internal bool Destroyed { get; private set; }

        public Android.Content.Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsChangingConfigurations { get; internal set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public IWindowManager WindowManager { get; } = new Android.Views.WindowManager();

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnTitleChanged(value);
            }
        }

        public virtual void SetTitle(int titleId) => Title = GetString(titleId);

        internal virtual void OnTitleChanged(string title)
        {
        }

        public void RunOnUiThread(Action action)
        {
            if (Host.IsUiThread)
            {
                action();
            }
            else
            {
                Host.Post(action);
            }
        }

        public void SetContentView(int layoutResID)
        {
            Decor.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Decor, true);
        }

        public View FindViewById(int id) => Decor.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Decor.FindViewById<T>(id);

        public void Finish()
        {
            IsFinishing = true;
            Host.Post(() => Host.Finish(this));
        }

        // a new instance with the same intent takes this one's place (posted, as Android relaunches)
        public void Recreate() => Host.Post(() => Host.Recreate(this));

        // the menu is made again from scratch on the next pass (posted)
        public void InvalidateOptionsMenu()
        {
            if (_menuPosted)
            {
                return;
            }
            _menuPosted = true;
            Host.Post(() =>
            {
                _menuPosted = false;
                if (!Destroyed)
                {
                    CreateOptionsMenu();
                }
            });
        }

        internal void CreateOptionsMenu()
        {
            var menu = (StandInMenu)OptionsMenu;
            menu.Clear();
            // OnPrepareOptionsMenu runs only when the menu is made again. Android also calls it
            // each time before the menu is shown.
            if (!OnCreateOptionsMenu(menu) || !OnPrepareOptionsMenu(menu))
            {
                menu.Clear();
            }
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed() => Finish();

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        // the fragments follow the activity (FragmentActivity): 0 none, 2 created, 3 stopped, 4 started, 5 resumed
        internal virtual void DispatchFragments(int state)
        {
        }

        internal virtual bool HomeShown => false;

        // walks the life cycle to the stage given (3 resumed ... 0 destroyed); the window is on the screen once resumed
        internal void MoveTo(int target)
        {
            while (Stage < target && !Destroyed)
            {
                switch (Stage)
                {
                    case 0:
                        // The saved state is always null here, even on recreation. Android passes
                        // the saved Bundle when an activity is recreated.
                        OnCreate(null);
                        DispatchFragments(2);
                        break;
                    case 1:
                        OnStart();
                        DispatchFragments(4);
                        if (!_postCreated)
                        {
                            _postCreated = true;
                            OnPostCreate(null);
                        }
                        break;
                    case 2:
                        OnResume();
                        DispatchFragments(5);
                        Decor.DispatchAttach(true);
                        break;
                }
                Stage++;
            }
            while (Stage > target)
            {
                switch (Stage)
                {
                    case 3:
                        DispatchFragments(4);
                        OnPause();
                        break;
                    case 2:
                        DispatchFragments(3);
                        OnStop();
                        break;
                    case 1:
                        DispatchFragments(0);
                        OnDestroy();
                        Destroyed = true;
                        Decor.DispatchAttach(false);
                        break;
                }
                Stage--;
            }
        }
    }
}
