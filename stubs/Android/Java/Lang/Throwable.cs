// Stand-in for the Android host: java.lang exceptions as .NET exceptions.
namespace Java.Lang
{
    public partial class Throwable : System.Exception
    {
        /// <summary>
        /// A plain System.Exception with no Java object behind it, unlike the Android binding,
        /// whose Throwable wraps a Java instance.
        /// </summary>
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception inner) : base(message, inner)
        {
        }
    }

    public partial class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception inner) : base(message, inner)
        {
        }
    }

    public partial class InterruptedException : Exception
    {
        public InterruptedException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public partial class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }

        public IOException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }

    public partial class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}
