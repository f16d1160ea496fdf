/*
 * An image view that fits a bitmap into its bounds, centres it, and lets the user pinch-zoom and
 * drag it by editing one shared Matrix. Every touch goes first to a ScaleGestureDetector, whose
 * nested ScaleListener changes _saveScale, scales the matrix and clamps its translation. The same
 * touch handler then pans the image within edge limits and treats a release with very little
 * movement as a click. OnMeasure resets the view to the fitted state from the bitmap size stored
 * by SetImageBitmap, and it recomputes the _right/_bottom limits that both the drag and the zoom
 * code read.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorraBex.helper;
using DorraBex.interfaces;
using Java.Lang;
using Object = Java.Lang.Object;

namespace com.synelix.dorrabex.helper
{
    /// <summary>
    /// Zoomable image view to be used by the manual/documenation parts
    /// </summary>
	public class ZoomableImageView : ImageView
	{
		private const int NONE = 0;
		private const int DRAG = 1;
		private const int ZOOM = 2;
		/// <summary>
		/// CLICK is not a mode value; on release it serves as a pixel threshold for telling a tap
		/// from a drag.
		/// </summary>
		private const int CLICK = 3;
		/// <summary>
		/// Holds NONE, DRAG or ZOOM. The touch handler and OnScaleBegin both write it, and Move
		/// events read it.
		/// </summary>
		private int _mode;

		private Matrix _matrix = new Matrix();
		/// <summary>
		/// _last is the pointer position at the previous handled event, used to compute each move's
		/// delta; _start is where the gesture began, used for click detection.
		/// </summary>
		private PointF _last = new PointF();
		private PointF _start = new PointF();
		private float _minScale = 1f;
		private float _maxScale = 4f;
		/// <summary>
		/// Zoom relative to the fitted size: 1 means fitted to the view. OnScale clamps it to the
		/// range from _minScale to _maxScale.
		/// </summary>
		private float _saveScale = 1f;
		/// <summary>
		/// Half of the empty space left beside (X) or above and below (Y) the fitted image, used to
		/// centre it.
		/// </summary>
		private float _redundantXSpace;
        private float _redundantYSpace;
		private float _width;
        private float _height;
		/// <summary>
		/// Scaled image width or height minus the view size. A positive value is how far the image
		/// may be shifted left or up. Example: view width 1000, fitted width 800, scale 2 gives
		/// 1600 - 1000 = 600.
		/// </summary>
		private float _right;
        private float _bottom;
		private float _origWidth;
        private float _origHeight;
        private float _bmWidth;
        private float _bmHeight;

        /// <summary>
        /// Buffer for Matrix.GetValues; MtransX and MtransY index the current translation.
        /// </summary>
        private float[] _matrixValues;
        
        private ScaleGestureDetector _mScaleDetector;
		private readonly Context _context;
        private IServtoothCallback _callback;

        /// <summary>
        /// Constructor to create a new instance with given context and attribute set
        /// </summary>
        /// <param name="context">The context</param>
        /// <param name="attr">The attribute set</param>
		public ZoomableImageView(Context context, IAttributeSet attr) : base(context, attr)
        {
            Clickable = true;
            _context = context;
            _mScaleDetector = new ScaleGestureDetector(context, new ScaleListener(this));
            _matrix.SetTranslate(1f, 1f);
            _matrixValues = new float[9];
            ImageMatrix = _matrix;
            // Matrix scale type makes the view draw with ImageMatrix, so changes to _matrix are
            // what move and zoom the image.
            SetScaleType(ImageView.ScaleType.Matrix);

            Touch += (object sender, TouchEventArgs args) =>
            {
                // The detector sees the event before the switch, so a pinch has already updated
                // _saveScale, _mode and _matrix by the time Move runs.
                _mScaleDetector.OnTouchEvent(args.Event);
                _matrix.GetValues(_matrixValues);
                // Translation before this event's delta is applied, used to clamp the delta at the
                // edges.
                var x = _matrixValues[Matrix.MtransX];
                var y = _matrixValues[Matrix.MtransY];
                var curr = new PointF(args.Event.GetX(), args.Event.GetY());

                switch (args.Event.Action)
                {
                    case MotionEventActions.Down:   // Action is performed after single click as well as start of a multi gesture
                        _last.Set(args.Event.GetX(), args.Event.GetY());
                        _start.Set(_last);
                        _mode = DRAG;
                        break;

                    case MotionEventActions.Pointer1Down:
                        _last.Set(args.Event.GetX(), args.Event.GetY());
                        _start.Set(_last);
                        _mode = ZOOM;
                        break;

                    // On move
                    case MotionEventActions.Move:
                        // A single finger pans only when zoomed past the fitted size. In ZOOM
                        // mode, movement of the pointer also pans.
                        if (_mode == ZOOM || (_mode == DRAG && _saveScale > _minScale))
                        {
                            var deltaX = curr.X - _last.X;
                            var deltaY = curr.Y - _last.Y;

                            var scaleWidth = Math.Round(_origWidth * _saveScale);
                            var scaleHeight = Math.Round(_origHeight * _saveScale);

                            // Image narrower than the view: horizontal movement is dropped and y
                            // is kept between -_bottom and 0. Example: y = -50, deltaY = 80 gives
                            // 30 > 0, so deltaY becomes 50 and y ends at 0.
                            if (scaleWidth < _width)
                            {
                                deltaX = 0;

                                if (y + deltaY > 0)
                                {
                                    deltaY = -y;
                                }
                                else if (y + deltaY < -_bottom)
                                {
                                    // This delta lands the new y exactly on -_bottom, so the
                                    // image's bottom edge meets the view's bottom edge.
                                    deltaY = -(y + _bottom);
                                }
                            }
                            else if (scaleHeight < _height)
                            {
                                deltaY = 0;
                                if (x + deltaX > 0)
                                {
                                    deltaX = -x;
                                }
                                else if (x + deltaX < -_right)
                                {
                                    deltaX = -(x + _right);
                                }

                            }
                            else
                            {
                                // Image larger than the view in both directions: x and y are each
                                // clamped so that no gap opens at any edge.
                                if (x + deltaX > 0)
                                {
                                    deltaX = -x;
                                }
                                else if (x + deltaX < -_right)
                                {
                                    deltaX = -(x + _right);
                                } 

                                if (y + deltaY > 0)
                                {
                                    deltaY = -y;
                                }
                                else if (y + deltaY < -_bottom)
                                {
                                    deltaY = -(y + _bottom);
                                }
                            }

                            _matrix.PostTranslate(deltaX, deltaY);
                            // _last advances only when a pan was applied, so ignored moves do not
                            // build up a delta.
                            _last.Set(curr.X, curr.Y);
                        }

                        break;

                    // On release
                    case MotionEventActions.Up:
                        _mode = NONE;
                        // The cast truncates. A release less than 3 px from the press on both axes
                        // counts as a click.
                        var xDiff = (int)Math.Abs(curr.X - _start.X);
                        var yDiff = (int)Math.Abs(curr.Y - _start.Y);
                        if (xDiff < CLICK && yDiff < CLICK)
                        {
                            PerformClick();
                        }

                        break;

                    case MotionEventActions.Pointer1Up:
                        // Mode NONE makes later Move events do nothing until a new Down or scale
                        // begin sets a mode again.
                        _mode = NONE;
                        break;
                }

                // The matrix is reassigned and the view redrawn after every event, including ones
                // that changed nothing.
                ImageMatrix = _matrix;
                Invalidate();
                return;
            };
        }

        /// <summary>
        /// Sets an image bitmap and updates the height and the width of the image
        /// </summary>
        /// <param name="bm">The new bitmap</param>
        public override void SetImageBitmap(Bitmap bm)
        {
            base.SetImageBitmap(bm);
            // Stores the bitmap size that OnMeasure uses for the fit. The bitmap is dereferenced
            // here, so it must not be null.
            _bmWidth = bm.Width;
            _bmHeight = bm.Height;
        }

        /// <summary>
        /// The callback is invoked at the end of each pinch gesture, from OnScaleEnd.
        /// </summary>
        internal void SetCallback(IServtoothCallback callback)
        {
            _callback = callback;
        }

        public void SetMaxZoom(float maxZoom)
        {
            // Read at the next OnScale clamp, so a lower value takes effect on the next pinch
            // step.
            _maxScale = maxZoom;
        }


        /// <summary>
        /// Called when the view should measure itsef. Determines the scaling based on the initil image width
        /// and height and recalculates the required matrix based on the dimentions
        /// </summary>
        /// <param name="widthMeasureSpec">The width measurement</param>
        /// <param name="heightMeasureSpec">The height measurement</param>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            _width = View.MeasureSpec.GetSize(widthMeasureSpec);
            _height = View.MeasureSpec.GetSize(heightMeasureSpec);

            // Fit to screen.
            var scaleX = _width / _bmWidth;
            var scaleY = _height / _bmHeight;
            // The smaller ratio makes the whole bitmap fit. Example: view 1000x800 and bitmap
            // 500x500 give ratios 2 and 1.6, so scale 1.6 and an 800x800 image.
            var scale = Math.Min(scaleX, scaleY);
            // SetScale replaces the whole matrix and _saveScale is reset to 1, so each measure
            // pass discards any zoom or pan.
            _matrix.SetScale(scale, scale);
            ImageMatrix = _matrix;
            _saveScale = 1f;

            // Center the image
            _redundantYSpace = _height - scale * _bmHeight;
            // Continuing the example: (1000 - 800) / 2 = 100 px on each side horizontally, and 0
            // vertically.
            _redundantXSpace = _width - scale * _bmWidth;
            _redundantYSpace /= 2;
            _redundantXSpace /= 2;
            _matrix.PostTranslate(_redundantXSpace, _redundantYSpace);

            // Fitted image size at scale 1, the base that the move and scale code multiply by
            // _saveScale.
            _origWidth = _width - 2 * _redundantXSpace;
            _origHeight = _height - 2 * _redundantYSpace;
            _right = _width * _saveScale - _width - 2 * _redundantXSpace * _saveScale;
            _bottom = _height * _saveScale - _height - 2 * _redundantYSpace * _saveScale;
            ImageMatrix = _matrix;
        }

        /// <summary>
        /// Gets the current save scale
        /// </summary>
        /// <returns>The current save scale</returns>
        public float GetSaveScale()
        {
            return _saveScale;
        }

        private class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            private ZoomableImageView _imageView;

            internal ScaleListener(ZoomableImageView imageView)
            {
                _imageView = imageView;
            }

            /// <summary>
            /// Setting ZOOM lets Move events pan during the pinch. Returning true lets the detector
            /// continue the gesture.
            /// </summary>
            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                _imageView._mode = ZOOM;
                return true;
            }

            public override bool OnScale(ScaleGestureDetector detector)
            {
                var mScaleFactor = detector.ScaleFactor;
                var origScale = _imageView._saveScale;
                // Accumulates the factor, then clamps it. Example: 3.5 × 1.5 = 5.25 exceeds 4, so
                // the scale becomes 4 and the factor becomes 4 / 3.5 ≈ 1.14, which keeps the
                // matrix in step with _saveScale.
                _imageView._saveScale *= mScaleFactor;

                if (_imageView._saveScale > _imageView._maxScale)
                {
                    _imageView._saveScale = _imageView._maxScale;
                    mScaleFactor = _imageView._maxScale / origScale;
                }
                else if (_imageView._saveScale < _imageView._minScale)
                {
                    _imageView._saveScale = _imageView._minScale;
                    mScaleFactor = _imageView._minScale / origScale;
                }

                // The pan limits depend on the scale, so they are recomputed before any clamping
                // below uses them.
                _imageView._right = _imageView._width * _imageView._saveScale - _imageView._width - (2 * _imageView._redundantXSpace * _imageView._saveScale);
                _imageView._bottom = _imageView._height * _imageView._saveScale - _imageView._height - (2 * _imageView._redundantYSpace * _imageView._saveScale);
                // While the scaled image still fits the view in either dimension, it is scaled
                // about the view centre, which keeps it centred. Otherwise it is scaled about the
                // pinch focus.
                if (_imageView._origWidth * _imageView._saveScale <= _imageView._width || _imageView._origHeight * _imageView._saveScale <= _imageView._height)
                {
                    _imageView._matrix.PostScale(mScaleFactor, mScaleFactor, _imageView._width / 2, _imageView._height / 2);

                    // Only shrinking can pull an edge inside the view, so the translation is
                    // corrected only when the factor is below 1.
                    if (mScaleFactor < 1)
                    {
                        _imageView._matrix.GetValues(_imageView._matrixValues);
                        var x = _imageView._matrixValues[Matrix.MtransX];
                        var y = _imageView._matrixValues[Matrix.MtransY];
                        if (mScaleFactor < 1)
                        {
                            // If the width fits, only y is clamped. Otherwise the height is the
                            // dimension that fits, so only x is clamped.
                            if (Math.Round(_imageView._origWidth * _imageView._saveScale) < _imageView._width)
                            {
                                if (y < -_imageView._bottom)
                                {
                                    _imageView._matrix.PostTranslate(0, -(y + _imageView._bottom));
                                }
                                else if (y > 0)
                                {
                                    _imageView._matrix.PostTranslate(0, -y);
                                }
                            }
                            else
                            {
                                if (x < -_imageView._right)
                                {
                                    _imageView._matrix.PostTranslate(-(x + _imageView._right), 0);
                                }
                                else if (x > 0)
                                {
                                    _imageView._matrix.PostTranslate(-x, 0);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Scaling about the focus point keeps the content under the fingers in place.
                    _imageView._matrix.PostScale(mScaleFactor, mScaleFactor, detector.FocusX, detector.FocusY);
                    _imageView._matrix.GetValues(_imageView._matrixValues);
                    var x = _imageView._matrixValues[Matrix.MtransX];
                    var y = _imageView._matrixValues[Matrix.MtransY];
                    // When shrinking, both axes are clamped so that no gap appears at any edge.
                    if (mScaleFactor < 1)
                    {
                        if (x < -_imageView._right)
                        {
                            _imageView._matrix.PostTranslate(-(x + _imageView._right), 0);
                        }
                        else if (x > 0)
                        {
                            _imageView._matrix.PostTranslate(-x, 0);
                        }

                        if (y < -_imageView._bottom)
                        {
                            _imageView._matrix.PostTranslate(0, -(y + _imageView._bottom));
                        }
                        else if (y > 0)
                        {
                            _imageView._matrix.PostTranslate(0, -y);
                        }
                    }
                }

                return true;
            }

            public override void OnScaleEnd(ScaleGestureDetector detector)
            {
                base.OnScaleEnd(detector);
                // Notifies the optional callback once the pinch has ended.
                _imageView._callback?.Callback();
            }
        }
    }
}
