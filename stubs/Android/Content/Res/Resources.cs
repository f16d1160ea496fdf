// Stand-in for the Android host: Android.Content.Res.Resources reads R.txt and Resources/values[-<lang>]/*.xml of Host.AppDir.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.StandIn;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        private static readonly Dictionary<string, int> _androidIds = new Dictionary<string, int>
        {
            ["id/home"] = 0x0102002c, ["id/list"] = 0x0102000a, ["id/text1"] = 0x01020014, ["id/text2"] = 0x01020015,
            ["id/empty"] = 0x01020004, ["id/content"] = 0x01020002, ["id/title"] = 0x01020016, ["id/icon"] = 0x01020006,
            ["id/message"] = 0x0102000b, ["id/button1"] = 0x01020019, ["id/button2"] = 0x0102001a, ["id/button3"] = 0x0102001b,
        };
        private static readonly object _lock = new object();
        private static string _loadedFrom;
        private static Dictionary<string, int> _ids;
        private static Dictionary<int, (string Type, string Name)> _names;
        private static Dictionary<string, Dictionary<string, XElement>> _values;

        internal Resources(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Configuration Configuration { get; private set; }
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public AssetManager Assets => AssetManager.Instance;

        /// <summary>
        /// The new configuration is kept, but the display metrics are ignored.
        /// </summary>
        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
        {
            Configuration = config;
        }

        public string GetString(int id) => Decode(Value("string", id));

        public string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormat(GetString(id), formatArgs);

        /// <summary>
        /// This returns the decoded plain string, so any styling markup in the resource is lost;
        /// Android's getText keeps that styling as spans.
        /// </summary>
        public string GetText(int id) => GetString(id);

        public Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(ParseColor(Value("color", id)));

        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            // This only checks that the id exists, then hands back a placeholder drawable instead
            // of loading the image.
            GetResourceEntryName(id);
            return Android.Graphics.Drawables.Drawable.Placeholder(id);
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            Load();
            string key = name.Contains('/') ? name.Substring(name.IndexOf(':') + 1) : defType + "/" + name;
            // For the android package, only the small fixed table of ids above is known; any other
            // framework name gives 0.
            if (name.StartsWith("android:") || defPackage == "android")
            {
                return _androidIds.TryGetValue(key, out int androidId) ? androidId : 0;
            }
            return _ids.TryGetValue(key, out int id) ? id : 0;
        }

        public string GetResourceEntryName(int id) => Entry(id).Name;

        public string GetResourceTypeName(int id) => Entry(id).Type;

        // "@string/x", "@+id/x", "@android:id/x" -> id; anything else -> 0
        public int ResolveReference(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@')
            {
                return 0;
            }
            string r = reference.Substring(1).TrimStart('+');
            if (r.StartsWith("android:"))
            {
                return _androidIds.TryGetValue(r.Substring(8), out int androidId) ? androidId : 0;
            }
            Load();
            int slash = r.IndexOf('/');
            // If the exact name is missing, the part after the slash is tried again in lower case,
            // so lookups are looser than Android's case-sensitive resource names.
            if (_ids.TryGetValue(r, out int id) || (slash > 0 && _ids.TryGetValue(r.Substring(0, slash + 1) + r.Substring(slash + 1).ToLowerInvariant(), out id)))
            {
                return id;
            }
            return 0;
        }

        public string ResolveText(string textOrReference)
        {
            if (textOrReference != null && textOrReference.StartsWith("@string/"))
            {
                return GetString(ResolveReference(textOrReference));
            }
            return textOrReference;
        }

        private (string Type, string Name) Entry(int id)
        {
            Load();
            if (!_names.TryGetValue(id, out var entry))
            {
                entry = _androidIds.Where(a => a.Value == id).Select(a => (a.Key.Split('/')[0], a.Key.Split('/')[1])).FirstOrDefault();
                if (entry.Item1 == null)
                {
                    throw new NotFoundException($"Resource ID #0x{id:x}");
                }
            }
            return entry;
        }

        private XElement Value(string type, int id)
        {
            var entry = Entry(id);
            string key = type + "/" + entry.Name;
            lock (_lock)
            {
                // Only the language qualifier is tried before the default folder; the region,
                // density and other qualifiers that Android weighs are not.
                foreach (string folder in new[] { "values-" + Configuration.Locale.Language, "values" })
                {
                    if (!_values.TryGetValue(folder, out var table))
                    {
                        _values[folder] = table = ReadValues(Host.FindResourceDir(folder));
                    }
                    if (table.TryGetValue(key, out var element))
                    {
                        string text = element.Value.Trim();
                        if (text.StartsWith("@") && !element.HasElements)
                        {
                            return Value(type, ResolveReference(text));
                        }
                        return element;
                    }
                }
            }
            throw new NotFoundException($"{type} resource ID #0x{id:x} ({entry.Name})");
        }

        private static Dictionary<string, XElement> ReadValues(string dir)
        {
            var table = new Dictionary<string, XElement>();
            if (dir == null)
            {
                return table;
            }
            foreach (string file in Directory.GetFiles(dir, "*.xml"))
            {
                foreach (var e in XDocument.Load(file, LoadOptions.PreserveWhitespace).Root.Elements())
                {
                    string name = (string)e.Attribute("name");
                    string type = e.Name.LocalName switch
                    {
                        "item" => (string)e.Attribute("type"),
                        "string-array" => "array",
                        "integer-array" => "array",
                        "array" => "array",
                        var other => other,
                    };
                    if (name != null && type != null)
                    {
                        table[type + "/" + name] = e;
                    }
                }
            }
            return table;
        }

        private static void Load()
        {
            lock (_lock)
            {
                if (_loadedFrom == Host.AppDir)
                {
                    return;
                }
                _ids = new Dictionary<string, int>();
                _names = new Dictionary<int, (string, string)>();
                _values = new Dictionary<string, Dictionary<string, XElement>>(StringComparer.OrdinalIgnoreCase);
                string rtxt = Path.Combine(Host.AppDir, "R.txt");
                if (File.Exists(rtxt))
                {
                    foreach (string line in File.ReadLines(rtxt))
                    {
                        string[] p = line.Split(' ');
                        if (p.Length == 4 && p[0] == "int" && p[3].StartsWith("0x"))
                        {
                            int id = Convert.ToInt32(p[3], 16);
                            _ids[p[1] + "/" + p[2]] = id;
                            _names[id] = (p[1], p[2]);
                        }
                    }
                }
                _loadedFrom = Host.AppDir;
            }
        }

        internal static void ResetCache()
        {
            lock (_lock) _loadedFrom = null;
        }

        // aapt's rules: quoted parts keep their whitespace, other whitespace collapses, \n \t \' \" \\ \uXXXX escapes
        private static string Decode(XElement element)
        {
            string raw = element.Value;
            var chars = new List<(char C, bool Soft)>();
            bool quoted = false;
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == '\\' && i + 1 < raw.Length)
                {
                    char n = raw[++i];
                    if (n == 'u' && i + 4 < raw.Length)
                    {
                        chars.Add(((char)Convert.ToInt32(raw.Substring(i + 1, 4), 16), false));
                        i += 4;
                    }
                    else
                    {
                        chars.Add((n == 'n' ? '\n' : n == 't' ? '\t' : n, false));
                    }
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && char.IsWhiteSpace(c))
                {
                    if (chars.Count == 0 || !chars[^1].Soft)
                    {
                        chars.Add((' ', true));
                    }
                }
                else
                {
                    chars.Add((c, false));
                }
            }
            int start = 0, end = chars.Count;
            while (start < end && chars[start].Soft) start++;
            while (end > start && chars[end - 1].Soft) end--;
            return new string(chars.Skip(start).Take(end - start).Select(x => x.C).ToArray());
        }

        private static int ParseColor(XElement element)
        {
            string hex = element.Value.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(hex.Select(ch => new string(ch, 2)));
            }
            uint argb = Convert.ToUInt32(hex, 16);
            return (int)(hex.Length == 6 ? argb | 0xff000000 : argb);
        }

        private static readonly Regex _format = new Regex(@"%(\d+\$)?([-#+ 0,(]*)(\d+)?(\.\d+)?([a-zA-Z%])");

        private string JavaFormat(string format, Java.Lang.Object[] args)
        {
            var culture = CultureInfo.GetCultureInfo(Configuration.Locale.Language);
            int next = 0;
            return _format.Replace(format, m =>
            {
                char conversion = m.Groups[5].Value[0];
                if (conversion == '%') return "%";
                if (conversion == 'n') return "\n";
                int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value.TrimEnd('$')) - 1 : next++;
                object arg = index < args.Length ? Java.Lang.Object.Unbox(args[index]) : null;
                string flags = m.Groups[2].Value;
                int precision = m.Groups[4].Success ? int.Parse(m.Groups[4].Value.Substring(1)) : -1;
                string s;
                switch (char.ToLowerInvariant(conversion))
                {
                    case 'd':
                        s = Convert.ToInt64(arg).ToString(flags.Contains(',') ? "N0" : "D", culture);
                        break;
                    case 'f':
                        s = Convert.ToDouble(arg).ToString((flags.Contains(',') ? "N" : "F") + (precision < 0 ? 6 : precision), culture);
                        break;
                    case 'x':
                        s = Convert.ToInt64(arg).ToString("x");
                        break;
                    default:
                        s = arg == null ? "null" : arg is bool b ? (b ? "true" : "false") : Convert.ToString(arg, culture);
                        if (precision >= 0 && s.Length > precision) s = s.Substring(0, precision);
                        break;
                }
                if (char.IsUpper(conversion)) s = s.ToUpperInvariant();
                int width = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
                return flags.Contains('-') ? s.PadRight(width) : s.PadLeft(width, flags.Contains('0') ? '0' : ' ');
            });
        }

        public partial class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string name) : base(name)
            {
            }
        }
    }
}
