/*
 * Produces a blurred copy of a bitmap or of what a view currently draws. The view overload first
 * renders the view into an ARGB bitmap; the bitmap overload halves the size, runs the RenderScript
 * blur intrinsic and returns the result at that reduced size.
 */
using Android.Content;
using Android.Graphics;
using Android.Renderscripts;
using Android.Views;
using Math = System.Math;

namespace MELBETRA.DROID
{
	public class BlurBuilder
	{
		private const float BITMAP_SCALE = 0.5f;
		private const float BLUR_RADIUS = 20f;

		public static Bitmap Blur(View view)
		{
			return Blur(view.Context, GetScreenshot(view));
		}

		public static Bitmap Blur(Context context, Bitmap image)
		{
			// A 1080x1920 image becomes 540x960, and that smaller size is also the size of the
			// returned bitmap.
			int width = (int)Math.Round(image.Width * BITMAP_SCALE);
			int height = (int)Math.Round(image.Height * BITMAP_SCALE);

			Bitmap inputBitmap = Bitmap.CreateScaledBitmap(image, width, height, false);
			Bitmap outputBitmap = Bitmap.CreateBitmap(inputBitmap);

			RenderScript rs = RenderScript.Create(context);
			ScriptIntrinsicBlur theIntrinsic = ScriptIntrinsicBlur.Create(rs, Element.U8_4(rs));
			Allocation tmpIn = Allocation.CreateFromBitmap(rs, inputBitmap);
			Allocation tmpOut = Allocation.CreateFromBitmap(rs, outputBitmap);

			theIntrinsic.SetRadius(BLUR_RADIUS);
			theIntrinsic.SetInput(tmpIn);
			theIntrinsic.ForEach(tmpOut);
			tmpOut.CopyTo(outputBitmap);

			// All four RenderScript objects are released on each call, after the blurred pixels
			// have been copied back into outputBitmap.
			tmpIn.Destroy();
			tmpOut.Destroy();
			theIntrinsic.Destroy();
			rs.Destroy();

			return outputBitmap;
		}

		private static Bitmap GetScreenshot(View view)
		{
			// Width and Height are zero until the view has been laid out, and Bitmap.CreateBitmap
			// rejects a zero size, so this must run after layout.
			Bitmap image = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
			Canvas canvas = new Canvas(image);
			view.Draw(canvas);
			return image;
		}
	}
}
