/*
 * Provides a freehand drawing surface: touch moves build a path that is shown live, and lifting
 * the finger paints that path into a backing bitmap and empties it. OnDraw draws the bitmap first
 * and the live path on top. The bitmap is created on each size change and replaced by Clear, and
 * AllowDrawing lets touches be swallowed without drawing.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace JalreRex.Droid.CustomRenderer
{
    public class DrawView : View
    {
        private Path DrawPath;
        private Paint DrawPaint;
        private Paint CanvasPaint;
        private Canvas DrawCanvas;
        private Bitmap CanvasBitmap;

        public bool AllowDrawing { get; set; }

        public DrawView(Context context) : base(context)
        {
            AllowDrawing = true;
            Start();
        }

        public Color CurrentLineColor { get; set; }

        /// <summary>
        /// Read only when Start builds DrawPaint; OnDraw refreshes the paint's color but not its
        /// width.
        /// </summary>
        public float PenWidth { get; set; }

        public void Start()
        {
            CurrentLineColor = Color.Black;
            PenWidth = 5.0f;

            DrawPath = new Path();
            DrawPaint = new Paint
            {
                Color = CurrentLineColor,
                AntiAlias = true,
                StrokeWidth = PenWidth
            };

            DrawPaint.SetStyle(Paint.Style.Stroke);
            DrawPaint.StrokeJoin = Paint.Join.Round;
            DrawPaint.StrokeCap = Paint.Cap.Round;

            CanvasPaint = new Paint
            {
                Dither = true
            };
        }

        public void Clear()
        {
            if (CanvasBitmap != null)
            {
                // A fresh bitmap of the same size empties it, and the old one is recycled; before
                // the first size change there is nothing to clear.
                var old = CanvasBitmap;
                CanvasBitmap = Bitmap.CreateBitmap(CanvasBitmap.Width, CanvasBitmap.Height, Bitmap.Config.Argb8888);
                old.Recycle();
                DrawCanvas = new Canvas(CanvasBitmap);
                Invalidate();
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            // A size change replaces the bitmap, so strokes drawn before it are discarded.
            CanvasBitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
            DrawCanvas = new Canvas(CanvasBitmap);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // The color is copied on every draw, so a color change also affects the stroke in
            // progress, while committed strokes keep the color they were painted with.
            DrawPaint.Color = CurrentLineColor;
            canvas.DrawBitmap(CanvasBitmap, 0, 0, CanvasPaint);
            canvas.DrawPath(DrawPath, DrawPaint);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!AllowDrawing)
            {
                // Touches are still consumed while drawing is off, so they do not pass to views
                // underneath.
                Invalidate();
                return true;
            }

            var touchX = e.GetX();
            var touchY = e.GetY();

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    DrawPath.MoveTo(touchX, touchY);
                    break;
                case MotionEventActions.Move:
                    DrawPath.LineTo(touchX, touchY);
                    break;
                case MotionEventActions.Up:
                    // Commits the stroke with the paint as it is now, then empties the path for
                    // the next stroke.
                    DrawCanvas.DrawPath(DrawPath, DrawPaint);
                    DrawPath.Reset();
                    break;
                default:
                    // Other actions, such as Cancel, are reported as not consumed.
                    return false;
            }

            Invalidate();
            // Returning true for Down is what makes Android deliver the following Move and Up
            // events.
            return true;
        }
    }
}
