/*
 * Draws the latest detected barcode on a graphic overlay as a red outlined box with its raw value
 * as text. UpdateItem stores the barcode and requests a redraw, and Draw later paints whatever
 * value is current at that moment.
 */
using Android.Gms.Vision.Barcodes;
using Android.Graphics;

namespace MELBETRA.DROID
{
    public class BarcodeGraphic : GraphicOverlay.Graphic
    {
        private int _id;
        private Paint _rectPaint;
        private Paint _textPaint;
        /// <summary>
        /// Marked volatile so that a barcode stored by UpdateItem on one thread is visible to Draw
        /// on another.
        /// </summary>
        private volatile Barcode _barCode;

        public BarcodeGraphic(GraphicOverlay overlay) : base(overlay)
        {
            _rectPaint = new Paint();
            _rectPaint.Color = Color.Red;
            _rectPaint.SetStyle(Paint.Style.Stroke);
            _rectPaint.StrokeWidth = 5.0f;

            _textPaint = new Paint();
            _textPaint.Color = Color.Red;
            _textPaint.TextSize = 36.0f;
        }

        public int GetID()
        {
            return _id;
        }

        public void SetID(int pID)
        {
            _id = pID;
        }

        public Barcode GetBarcode()
        {
            return _barCode;
        }

        public void UpdateItem(Barcode pBarcode)
        {
            _barCode = pBarcode;
            PostInvalidate();
        }

        public override void Draw(Canvas canvas)
        {
            // Copied to a local so the null check and the drawing both use the same instance, even
            // if UpdateItem replaces it meanwhile.
            Barcode barCode = _barCode;
            if (barCode == null)
                return;

            RectF rect = new RectF(barCode.BoundingBox);
            // Each edge is passed through TranslateX or TranslateY before drawing.
            rect.Left = TranslateX(rect.Left);
            rect.Top = TranslateY(rect.Top);
            rect.Right = TranslateX(rect.Right);
            rect.Bottom = TranslateY(rect.Bottom);
            canvas.DrawRect(rect, _rectPaint);

            // The text baseline sits on the box's bottom edge, starting at its left edge.
            canvas.DrawText(barCode.RawValue, rect.Left, rect.Bottom, _textPaint);
        }
    }
}
