using Android.Content;
using Android.Graphics;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Replaces one of Typeface's static typefaces (e.g. "MONOSPACE") with a font from the assets,
    /// so every view whose theme uses that typeface shows the asset font.
    /// </summary>
    public static class FontsOverride
    {
        public static void SetDefaultFont(Context context, string staticTypefaceFieldName, string fontAssetName)
        {
            Typeface typeface = Typeface.CreateFromAsset(context.Assets, fontAssetName);
            Java.Lang.Reflect.Field field = typeface.Class.GetDeclaredField(staticTypefaceFieldName);
            field.Accessible = true;
            field.Set(null, typeface);
        }
    }
}
