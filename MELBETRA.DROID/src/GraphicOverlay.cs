using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace MELBETRA.DROID
{
    /// <summary>
    /// View laid over the camera preview that draws the graphics added to it, such as a detected
    /// barcode's box. Preview and overlay coordinates are taken as the same.
    /// </summary>
    public class GraphicOverlay : View
    {
        private List<Graphic> _graphics = new List<Graphic>();

        public GraphicOverlay(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Add(Graphic graphic)
        {
            _graphics.Add(graphic);
            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            foreach (Graphic graphic in _graphics)
            {
                graphic.Draw(canvas);
            }
        }

        public abstract class Graphic
        {
            private GraphicOverlay _overlay;

            public Graphic(GraphicOverlay overlay)
            {
                _overlay = overlay;
            }

            public abstract void Draw(Canvas canvas);

            public float TranslateX(float x)
            {
                return x;
            }

            public float TranslateY(float y)
            {
                return y;
            }

            public void PostInvalidate()
            {
                _overlay.PostInvalidate();
            }
        }
    }
}
