using System.Threading.Tasks;
using Android.Content;
using Android.Support.V4.Content;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Writes a file into the app's files directory and returns a content Uri from the app's
    /// FileProvider, so other apps can open it. A failure ends the task faulted.
    /// </summary>
    public static class FileProviderManager
    {
        public static Task<Android.Net.Uri> SaveFile(Context context, string fileName, byte[] data)
        {
            return Task.Run(() =>
            {
                var file = new Java.IO.File(context.FilesDir, fileName);
                System.IO.File.WriteAllBytes(file.AbsolutePath, data);
                return FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", file);
            });
        }
    }
}
