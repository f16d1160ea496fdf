// Stand-in for the Android host: Android.Views.View and ViewGroup, the view tree the app builds and the phone reads.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public partial class View : Java.Lang.Object
    {
        /// <summary>
        /// All attached views share this one token here; on Android each window has its own.
        /// </summary>
        private static readonly Android.OS.Binder _windowToken = new Android.OS.Binder();
        private IOnClickListener _clickListener;
        private EventHandler _click;
        private IOnFocusChangeListener _focusListener;
        private EventHandler<FocusChangeEventArgs> _focusChange;
        private EventHandler<TouchEventArgs> _touch;
        private View _focused;
        private bool _layoutPosted;

        // set by Fragment.RegisterForContextMenu: a long press builds the menu, a chosen item goes back to the fragment
        internal Action<IContextMenu, IContextMenuContextMenuInfo> ContextMenuCreator;
        internal Func<IMenuItem, bool> ContextItemSelected;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool Selected { get; set; }
        public float Alpha { get; set; } = 1f;
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool IsAttachedToWindow { get; private set; }
        public IBinder WindowToken => IsAttachedToWindow ? _windowToken : null;

        // stand-in: what kind of view this is (its class name: TextView, Button, ListView, ...)
        public string Kind => GetType().Name;

        public bool IsShown
        {
            get
            {
                for (View v = this; v != null; v = v.Parent)
                {
                    if (v.Visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                }
                return IsAttachedToWindow;
            }
        }

        public bool IsFocused => Root._focused == this;

        private View Root
        {
            get
            {
                View v = this;
                while (v.Parent != null)
                {
                    v = v.Parent;
                }
                return v;
            }
        }

        // a layout pass on the next turn of the queue, once however often it is asked for, while the view is on the screen
        internal void PostLayout(Action layout)
        {
            if (_layoutPosted)
            {
                return;
            }
            _layoutPosted = true;
            Host.Post(() =>
            {
                _layoutPosted = false;
                if (IsAttachedToWindow)
                {
                    layout();
                }
            });
        }

        public View FindViewById(int id) => id == -1 ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public event EventHandler Click
        {
            add
            {
                _clickListener = null;
                _click += value;
                Clickable = true;
            }
            remove { _click -= value; }
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            _clickListener = l;
            _click = null;
            Clickable = true;
        }

        // a touch goes to the view's Touch handlers first, as on Android
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Only the Touch handlers run here, even on a disabled view, and a ViewGroup hands
            // nothing to its children; on Android the touch also reaches OnTouchEvent and the
            // children, and a disabled view's listener is skipped.
            var args = new TouchEventArgs(true, e);
            _touch?.Invoke(this, args);
            return _touch != null && args.Handled;
        }

        public virtual bool PerformClick()
        {
            if (_clickListener != null)
            {
                _clickListener.OnClick(this);
                return true;
            }
            if (_click != null)
            {
                _click(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        public IOnFocusChangeListener OnFocusChangeListener
        {
            get { return _focusListener; }
            set
            {
                _focusListener = value;
                _focusChange = null;
            }
        }

        public event EventHandler<FocusChangeEventArgs> FocusChange
        {
            add
            {
                _focusListener = null;
                _focusChange += value;
            }
            remove { _focusChange -= value; }
        }

        public event EventHandler<TouchEventArgs> Touch
        {
            add { _touch += value; }
            remove { _touch -= value; }
        }

        // focus is kept per window (the root of the tree); the one who loses it hears of it first
        public bool RequestFocus()
        {
            // Only this view's own flags are checked; Android also refuses when an ancestor is
            // hidden or blocks descendant focus, and in touch mode it needs focusableInTouchMode.
            if (!Focusable || !Enabled || Visibility != ViewStates.Visible)
            {
                return false;
            }
            View root = Root;
            View old = root._focused;
            if (old != this)
            {
                root._focused = this;
                old?.FocusChanged(false);
                FocusChanged(true);
            }
            return true;
        }

        public void ClearFocus()
        {
            View root = Root;
            if (root._focused == this)
            {
                root._focused = null;
                FocusChanged(false);
            }
        }

        public View FindFocus()
        {
            View focused = Root._focused;
            for (View v = focused; v != null; v = v.Parent)
            {
                if (v == this)
                {
                    return focused;
                }
            }
            return null;
        }

        private void FocusChanged(bool hasFocus)
        {
            if (_focusListener != null)
            {
                _focusListener.OnFocusChange(this, hasFocus);
            }
            else
            {
                _focusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
            }
        }

        // a removed subtree takes its focus with it
        internal void DropFocusOf(View child)
        {
            View root = Root;
            for (View v = root._focused; v != null; v = v.Parent)
            {
                if (v == child)
                {
                    View focused = root._focused;
                    root._focused = null;
                    focused.FocusChanged(false);
                    return;
                }
            }
        }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Context.Resources.GetDrawable(resid);

        /// <summary>
        /// Padding is dropped here; Android stores it and lays the view out again.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        /// <summary>
        /// Nothing is redrawn here; on Android this schedules a draw of the view.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// The base does nothing here; Android's default records a measured size, and measure()
        /// throws if an override records none.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        internal void DispatchAttach(bool attached)
        {
            if (IsAttachedToWindow == attached)
            {
                return;
            }
            IsAttachedToWindow = attached;
            if (attached)
            {
                OnAttached();
            }
            if (this is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    group.GetChildAt(i).DispatchAttach(attached);
                }
            }
        }

        // on the screen now: a view that measures itself is measured to the screen's size (posted, as a layout pass)
        internal virtual void OnAttached()
        {
            // Only a class that overrides OnMeasure is measured, once per attach, with the whole
            // screen as an exact size; Android measures every view on each layout pass with specs
            // from its parent.
            if (GetType().GetMethod(nameof(OnMeasure), BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType != typeof(View))
            {
                var metrics = new DisplayMetrics();
                Host.Post(() => OnMeasure(metrics.WidthPixels | MeasureSpec.Exactly, metrics.HeightPixels | MeasureSpec.Exactly));
            }
        }

        public static partial class MeasureSpec
        {
            internal const int Exactly = 0x40000000;

            public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
        }

        public partial interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public partial interface IOnFocusChangeListener : IJavaObject
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public partial class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public abstract partial class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child)
        {
            if (child.Parent != null)
            {
                // Android throws IllegalStateException here.
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            child.LayoutParameters ??= new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            _children.Add(child);
            OnChildAdded(child);
            if (IsAttachedToWindow)
            {
                child.DispatchAttach(true);
            }
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                DropFocusOf(child);
                child.Parent = null;
                child.DispatchAttach(false);
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToArray())
            {
                RemoveView(child);
            }
        }

        internal virtual void OnChildAdded(View child)
        {
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var child in _children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }

            // android:layout_gravity (the drawer's side)
            internal int Gravity { get; set; }
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Pointer1Down = 5,
        Pointer1Up = 6,
    }

    public sealed partial class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;
        private readonly float _x2 = float.NaN;
        private readonly float _y2;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        // stand-in: a second finger on the screen
        internal MotionEvent(MotionEventActions action, float x, float y, float x2, float y2) : this(action, x, y)
        {
            _x2 = x2;
            _y2 = y2;
        }

        public MotionEventActions Action { get; }

        public int PointerCount => float.IsNaN(_x2) ? 1 : 2;

        public float GetX() => _x;

        public float GetY() => _y;

        /// <summary>
        /// Any index but 0 gives the second finger here, NaN for x and 0 for y when there is none;
        /// Android throws for an index out of range.
        /// </summary>
        public float GetX(int pointerIndex) => pointerIndex == 0 ? _x : _x2;

        public float GetY(int pointerIndex) => pointerIndex == 0 ? _y : _y2;
    }

    // two fingers that move apart or together scale by the change of their distance, around their middle
    public partial class ScaleGestureDetector : Java.Lang.Object
    {
        private readonly IOnScaleGestureListener _listener;
        private float _span;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
        {
            _listener = listener;
        }

        public float ScaleFactor { get; private set; } = 1f;
        public float FocusX { get; private set; }
        public float FocusY { get; private set; }

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.PointerCount < 2)
            {
                return false;
            }
            float span = MathF.Sqrt(MathF.Pow(e.GetX(1) - e.GetX(0), 2) + MathF.Pow(e.GetY(1) - e.GetY(0), 2));
            FocusX = (e.GetX(0) + e.GetX(1)) / 2;
            FocusY = (e.GetY(0) + e.GetY(1)) / 2;
            switch (e.Action)
            {
                case MotionEventActions.Pointer1Down:
                    _span = span;
                    // OnScaleBegin's answer is ignored here; on Android false ends the gesture
                    // before any OnScale.
                    _listener.OnScaleBegin(this);
                    break;
                case MotionEventActions.Move:
                    ScaleFactor = span / _span;
                    // The span moves on whatever OnScale answers; on Android false keeps the old
                    // span, so the next factor covers both moves.
                    _span = span;
                    _listener.OnScale(this);
                    break;
                case MotionEventActions.Pointer1Up:
                    _listener.OnScaleEnd(this);
                    break;
            }
            return true;
        }

        public partial interface IOnScaleGestureListener : IJavaObject
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public partial class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector) => false;

            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;

            public virtual void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }
    }

    public partial class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() : base(null)
        {
        }
    }

    public partial interface IWindowManager : IJavaObject
    {
        WindowMetrics CurrentWindowMetrics { get; }
        Display DefaultDisplay { get; }
    }

    public sealed partial class WindowMetrics : Java.Lang.Object
    {
        internal WindowMetrics(Rect bounds)
        {
            Bounds = bounds;
        }

        public Rect Bounds { get; }
    }

    public partial class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            var phone = new DisplayMetrics();
            outMetrics.WidthPixels = phone.WidthPixels;
            outMetrics.HeightPixels = phone.HeightPixels;
            outMetrics.Density = phone.Density;
        }
    }

    internal sealed partial class WindowManager : Java.Lang.Object, IWindowManager
    {
        public WindowMetrics CurrentWindowMetrics
        {
            get
            {
                var phone = new DisplayMetrics();
                return new WindowMetrics(new Rect(0, 0, phone.WidthPixels, phone.HeightPixels));
            }
        }

        public Display DefaultDisplay { get; } = new Display();
    }
}
