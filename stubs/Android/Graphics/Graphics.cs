// Stand-in for the Android host: Android.Graphics colours, bitmaps (PNG/BMP sizes), a 3x3 Matrix, points, rectangles and drawables.
using System;
using System.IO;

namespace Android.Graphics
{
    public partial struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color Red => new Color(unchecked((int)0xffff0000));

        public static implicit operator int(Color color) => color._argb;

        public override string ToString() => "#" + _argb.ToString("x8");
    }

    public partial class Matrix : Java.Lang.Object
    {
        public const int MtransX = 2;
        public const int MtransY = 5;

        private float[] _v = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

        public void GetValues(float[] values) => Array.Copy(_v, values, 9);

        public void SetTranslate(float dx, float dy) => _v = new[] { 1, 0, dx, 0, 1, dy, 0, 0, 1f };

        public void SetScale(float sx, float sy) => _v = new[] { sx, 0, 0, 0, sy, 0, 0, 0, 1f };

        public bool PostTranslate(float dx, float dy) => Post(new[] { 1, 0, dx, 0, 1, dy, 0, 0, 1f });

        public bool PostScale(float sx, float sy) => Post(new[] { sx, 0, 0, 0, sy, 0, 0, 0, 1f });

        public bool PostScale(float sx, float sy, float px, float py) => Post(new[] { sx, 0, px - sx * px, 0, sy, py - sy * py, 0, 0, 1f });

        // post-concatenation: this = m * this
        private bool Post(float[] m)
        {
            var r = new float[9];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    r[i * 3 + j] = m[i * 3] * _v[j] + m[i * 3 + 1] * _v[3 + j] + m[i * 3 + 2] * _v[6 + j];
                }
            }
            _v = r;
            return true;
        }
    }

    public partial class PointF : Java.Lang.Object
    {
        public float X;
        public float Y;

        public PointF()
        {
        }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void Set(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void Set(PointF p) => Set(p.X, p.Y);
    }

    public sealed partial class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public sealed partial class Bitmap : Java.Lang.Object
    {
        /// <summary>
        /// Only the size is kept. Unlike Android's Bitmap, there are no pixels to read or draw.
        /// </summary>
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public partial class BitmapFactory : Java.Lang.Object
    {
        // reads the size from a PNG or BMP header; anything else (or no stream) gives null, as a failed decode does
        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            var head = new byte[26];
            int n = 0, read;
            while (n < head.Length && (read = stream.Read(head, n, head.Length - n)) > 0)
            {
                n += read;
            }
            // Only the first 26 bytes are read, and JPEG, GIF, WebP and any other format give null
            // here, though Android decodes them.
            if (n >= 24 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
            {
                return new Bitmap(BigEndian(head, 16), BigEndian(head, 20));
            }
            if (n >= 26 && head[0] == 'B' && head[1] == 'M')
            {
                return new Bitmap(Math.Abs(BitConverter.ToInt32(head, 18)), Math.Abs(BitConverter.ToInt32(head, 22)));
            }
            return null;
        }

        private static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
    }
}

namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object
    {
        internal Drawable()
        {
        }

        // the drawable resource it stands for (0 when it is not one)
        public int ResourceId { get; private set; }

        internal static Drawable Placeholder(int id) => new Drawable { ResourceId = id };
    }

    public partial class AnimationDrawable : Drawable
    {
        public bool IsRunning { get; private set; }

        /// <summary>
        /// No frames are shown or scheduled here: Start and Stop only flip IsRunning, while
        /// Android's AnimationDrawable steps through its frames.
        /// </summary>
        public void Start() => IsRunning = true;

        public void Stop() => IsRunning = false;
    }

    public partial class ColorDrawable : Drawable
    {
        internal ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}

namespace Android.Graphics.Pdf
{
    internal static class Namespace
    {
    }
}
