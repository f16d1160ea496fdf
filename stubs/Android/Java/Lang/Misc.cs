// Stand-in for the Android host: java.lang helpers the app calls (StringBuilder, Math, Thread).
using System.Threading;

namespace Java.Lang
{
    public sealed partial class StringBuilder : Object
    {
        private readonly System.Text.StringBuilder _sb = new System.Text.StringBuilder();

        /// <summary>
        /// A null string appends nothing here, unlike Java, which appends the text null.
        /// </summary>
        public StringBuilder Append(string s)
        {
            _sb.Append(s);
            return this;
        }

        public override string ToString() => _sb.ToString();
    }

    public static partial class Math
    {
        public static int Round(float a) => (int)System.Math.Floor(a + 0.5f);
        public static float Abs(float a) => System.Math.Abs(a);
        public static float Min(float a, float b) => System.Math.Min(a, b);
    }

    public partial class Thread : Object
    {
        public static void Sleep(long millis)
        {
            try
            {
                System.Threading.Thread.Sleep((int)millis);
            }
            catch (ThreadInterruptedException e)
            {
                throw new InterruptedException(e.Message);
            }
        }
    }
}
