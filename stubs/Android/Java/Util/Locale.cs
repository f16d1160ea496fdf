// Stand-in for the Android host: java.util.Locale and java.util.UUID.
using System;

namespace Java.Util
{
    public sealed partial class Locale : Java.Lang.Object
    {
        private static Locale _default;

        public Locale(string language)
        {
            Language = (language ?? "").ToLowerInvariant();
        }

        // the phone's language: env var PHONE_LANGUAGE, else English
        public static Locale Default
        {
            get { return _default ??= new Locale(Environment.GetEnvironmentVariable("PHONE_LANGUAGE") ?? "en"); }
            set { _default = value; }
        }

        public string Language { get; }

        public override string ToString() => Language;
        public override bool Equals(object obj) => obj is Locale l && l.Language == Language;
        public override int GetHashCode() => Language.GetHashCode();
    }

    public sealed partial class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        /// <summary>
        /// Bad input throws FormatException here, not Java's IllegalArgumentException, and
        /// Guid.Parse also accepts forms such as braces that Java rejects.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => _value.ToString();
        public override bool Equals(object obj) => obj is UUID u && u._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }
}
