// Stand-in for the Android host: Android.Widget text, button, switch and image views and the plain layouts.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public virtual string Text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }

        public string Hint { get; set; }
        public int CurrentTextColor { get; private set; } = Color.Black;
        public TextUtils.TruncateAt Ellipsize { get; set; }

        public void SetText(int resid) => Text = Context.GetText(resid);

        public void SetTextColor(Color color) => CurrentTextColor = color;

        /// <summary>
        /// Ignored here; Android's TextView takes its color from the list for the current state,
        /// but in this stub CurrentTextColor stays unchanged.
        /// </summary>
        public void SetTextColor(ColorStateList colors)
        {
        }

        public void SetHintTextColor(Color color)
        {
        }

        /// <summary>
        /// Does nothing here; Android keeps the text on one line that scrolls horizontally.
        /// </summary>
        public void SetSingleLine(bool singleLine)
        {
        }
    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
        }

        /// <summary>
        /// Empty in this stub; Android's EditText selects all of its text.
        /// </summary>
        public void SelectAll()
        {
        }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }
    }

    public abstract partial class CompoundButton : Button
    {
        private bool _checked;
        private bool _broadcasting;
        private IOnCheckedChangeListener _listener;

        protected CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                {
                    return;
                }
                _checked = value;
                if (_broadcasting)
                {
                    return;
                }
                _broadcasting = true;
                try
                {
                    _listener?.OnCheckedChanged(this, value);
                }
                finally
                {
                    _broadcasting = false;
                }
            }
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => _listener = listener;

        // a tap toggles, then the click listeners hear of it
        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public partial interface IOnCheckedChangeListener : IJavaObject
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }
    }

    public partial class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Matrix ImageMatrix { get; set; } = new Matrix();

        // stand-in: the picture shown (a drawable resource placeholder) or the bitmap set
        public Drawable Drawable { get; private set; }
        public Bitmap Bitmap { get; private set; }

        public void SetImageResource(int resId)
        {
            Drawable = resId == 0 ? null : Context.Resources.GetDrawable(resId);
            Bitmap = null;
        }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            Bitmap = bm;
            Drawable = null;
        }

        /// <summary>
        /// Ignored here; on Android the scale type decides how the image is fitted into the view.
        /// </summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }

        public sealed partial class ScaleType : Java.Lang.Object
        {
            private ScaleType()
            {
            }

            public static ScaleType Matrix { get; } = new ScaleType();
        }
    }

    public partial class Space : View
    {
        public Space(Context context) : base(context)
        {
        }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public partial class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context)
        {
        }
    }

    public partial class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
        }
    }

    public partial class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }
    }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public partial class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }
    }
}
