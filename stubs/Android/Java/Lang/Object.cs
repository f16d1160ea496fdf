// Stand-in for the Android host: java.lang.Object, the base of every bound Java type.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable, Android.Runtime.IJavaObject
    {
        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// This releases nothing, while a bound Xamarin object gives up its JNI handle here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new Boxed(value);
        public static implicit operator Object(int value) => new Boxed(value);
        public static implicit operator Object(long value) => new Boxed(value);
        public static implicit operator Object(double value) => new Boxed(value);
        public static implicit operator Object(float value) => new Boxed(value);
        public static implicit operator Object(bool value) => new Boxed(value);

        // a .NET value handed on as a Java object
        internal sealed class Boxed : Object
        {
            internal readonly object Value;

            internal Boxed(object value)
            {
                Value = value;
            }

            public override string ToString() => Value?.ToString();
            public override bool Equals(object obj) => obj is Boxed b ? Equals(Value, b.Value) : Equals(Value, obj);
            public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        }

        internal static object Unbox(object o) => o is Boxed b ? b.Value : o;
    }

    public sealed partial class Class : Object
    {
        private readonly Type _type;

        internal Class(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// This gives the .NET full type name, not the Java class name that Xamarin's Class.Name
        /// reports.
        /// </summary>
        public string Name => _type.FullName;
    }

    public sealed partial class Void : Object
    {
        private Void()
        {
        }
    }
}
