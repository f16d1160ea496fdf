// Stand-in for the Android host: Android.Views.LayoutInflater builds views from Resources/layout/<name>.xml by element name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.StandIn;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public partial class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        private static Dictionary<string, Type> _standInViews;
        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            XElement element = Load(resource);
            // A merge root goes into root here even when attachToRoot is false; Android throws an
            // InflateException then, and also when root is null.
            if (element.Name.LocalName == "merge")
            {
                AddChildren(element, root);
                return root;
            }
            View view = Create(element);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private XElement Load(int resource)
        {
            Resources res = _context.Resources;
            string name = res.GetResourceEntryName(resource);
            string file = Host.FindResourceFile("layout", name, res.Configuration.Locale.Language) ?? throw new Resources.NotFoundException("layout/" + name);
            return XDocument.Load(file, LoadOptions.SetBaseUri).Root;
        }

        private void AddChildren(XElement element, ViewGroup parent)
        {
            foreach (var e in element.Elements())
            {
                if (e.Name.LocalName == "include")
                {
                    XElement included = Load(_context.Resources.ResolveReference((string)e.Attribute("layout")));
                    if (included.Name.LocalName == "merge")
                    {
                        AddChildren(included, parent);
                        continue;
                    }
                    View view = Create(included);
                    // Only attributes Apply knows are taken from the include tag; Android also
                    // lets its layout_width and layout_height override the included root's.
                    Apply(view, e);
                    parent.AddView(view);
                }
                else if (e.Name.LocalName != "requestFocus")
                {
                    // A requestFocus tag is skipped here; Android focuses its parent view.
                    parent.AddView(Create(e));
                }
            }
        }

        private View Create(XElement e)
        {
            string tag = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
            // A class that cannot be found or built throws InvalidOperationException here, where
            // Android throws InflateException.
            Type type = ViewType(tag) ?? throw new InvalidOperationException($"Binary XML file {e.BaseUri}: Error inflating class {tag}");
            ConstructorInfo withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            ConstructorInfo plain = type.GetConstructor(new[] { typeof(Context) });
            View view = withAttrs != null
                ? (View)withAttrs.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { _context, new AttributeSet(e) }, null)
                : (View)(plain ?? throw new InvalidOperationException($"Error inflating class {tag}: no constructor (Context)")).Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { _context }, null);
            view.LayoutParameters = new ViewGroup.LayoutParams(Dimension((string)e.Attribute(A + "layout_width")), Dimension((string)e.Attribute(A + "layout_height")))
            {
                Gravity = Gravity((string)e.Attribute(A + "layout_gravity")),
            };
            Apply(view, e);
            if (view is ViewGroup group)
            {
                AddChildren(e, group);
            }
            return view;
        }

        private void Apply(View view, XElement e)
        {
            Resources res = _context.Resources;
            foreach (var a in e.Attributes().Where(a => a.Name.Namespace == A))
            {
                string v = a.Value;
                switch (a.Name.LocalName)
                {
                    case "id":
                        view.Id = res.ResolveReference(v);
                        break;
                    case "visibility":
                        view.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "enabled":
                        view.Enabled = v != "false";
                        break;
                    case "clickable":
                        view.Clickable = v == "true";
                        break;
                    case "focusable":
                    case "focusableInTouchMode":
                        view.Focusable = v == "true";
                        break;
                    case "alpha":
                        view.Alpha = float.Parse(v, CultureInfo.InvariantCulture);
                        break;
                    case "text" when view is TextView text:
                        text.Text = res.ResolveText(v);
                        break;
                    case "hint" when view is TextView hinted:
                        hinted.Hint = res.ResolveText(v);
                        break;
                    case "prompt" when view is Spinner spinner:
                        spinner.Prompt = res.ResolveText(v);
                        break;
                    case "checked" when view is CompoundButton button:
                        button.Checked = v == "true";
                        break;
                    case "src" when view is ImageView image:
                        image.SetImageResource(res.ResolveReference(v));
                        break;
                }
            }
        }

        private int Dimension(string value)
        {
            switch (value)
            {
                // A missing size becomes wrap_content here; Android throws when a view inside a
                // parent lacks layout_width or layout_height.
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
            }
            string number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            if (!float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out float size))
            {
                return ViewGroup.LayoutParams.WrapContent;
            }
            // Every unit but px is scaled by density and truncated; Android rounds, and converts
            // sp, pt, in and mm by their own scales.
            return (int)(value.EndsWith("px") ? size : size * new DisplayMetrics().Density);
        }

        private static int Gravity(string value)
        {
            if (value == null)
            {
                return 0;
            }
            // Only left, right, start or end is read; Android also honours center, top and bottom.
            return value.Contains("start") ? AndroidX.Core.View.GravityCompat.Start
                : value.Contains("left") ? 3
                : value.Contains("end") ? 0x800005
                : value.Contains("right") ? 5 : 0;
        }

        // "TextView" -> Android.Widget/Webkit/Views; "androidx.x.widget.Y" -> AndroidX.X.Widget.Y; "com.google.android.material..." -> Google.Android.Material...;
        // anything else is one of the app's own views, by its class name
        private static Type ViewType(string tag)
        {
            if (tag == null)
            {
                return null;
            }
            lock (typeof(LayoutInflater))
            {
                _standInViews ??= typeof(View).Assembly.GetTypes()
                    .Where(t => t.IsPublic && !t.IsAbstract && typeof(View).IsAssignableFrom(t))
                    .ToDictionary(t => t.FullName.ToLowerInvariant());
            }
            string key = tag.ToLowerInvariant();
            if (!key.Contains('.'))
            {
                return new[] { "android.widget.", "android.webkit.", "android.views." }.Select(p => Find(p + key)).FirstOrDefault(t => t != null);
            }
            key = key.StartsWith("com.google.") ? key.Substring(4) : key.StartsWith("android.view.") ? "android.views." + key.Substring(13) : key;
            return Find(key) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(tag)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
        }

        private static Type Find(string key) => _standInViews.TryGetValue(key, out var type) ? type : null;

        private sealed partial class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            internal AttributeSet(XElement element)
            {
                Element = element;
            }

            internal XElement Element { get; }
        }
    }
}
