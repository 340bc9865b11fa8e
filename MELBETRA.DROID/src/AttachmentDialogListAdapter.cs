using Android.Content;
using Android.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Options of the add-attachment dialog, one text row each from the given layout.
    /// </summary>
    public class AttachmentDialogListAdapter : ArrayAdapter
    {
        public AttachmentDialogListAdapter(Context context, int resource, object[] objects) : base(context, resource, objects)
        {
        }
    }
}
