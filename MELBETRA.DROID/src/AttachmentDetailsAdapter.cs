/*
 * Turns one attachment into four fixed text lines and hands them to a list view, one per row,
 * reusing a recycled row view when the list offers one.
 */
using System;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Rows of the attachment details dialog: file name and type, date added and who added it.
    /// </summary>
    public class AttachmentDetailsAdapter : BaseAdapter
    {
        /// <summary>
        /// Built once in the constructor and never changed, so Count and every position index into
        /// this same array.
        /// </summary>
        private string[] _details;

        public AttachmentDetailsAdapter(Attachment attachment)
        {
            // GetExtension keeps the leading dot, so a FileName of report.pdf gives File Type:
            // .pdf; an unset AddDate (DateTime.MinValue) leaves Date Added with only its label.
            _details = new string[]
            {
                "File Name: " + attachment.FileName,
                "File Type: " + System.IO.Path.GetExtension(attachment.FileName),
                "Date Added: " + (attachment.AddDate != DateTime.MinValue ? attachment.AddDate.ToString() : string.Empty),
                "Added By: " + attachment.AddedBy
            };
        }

        public override int Count
        {
            get { return _details.Length; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return _details[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The layout's root must be a TextView because the view is cast to one; a recycled
            // convertView is reused as it is, and only its text is replaced.
            TextView textView = (TextView)(convertView ?? LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Template_AlertDialog_Option, parent, false));
            textView.Text = _details[position];
            return textView;
        }
    }
}
