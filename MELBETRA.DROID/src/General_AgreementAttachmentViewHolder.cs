/*
 * Row holder for an agreement attachment, with a thumbnail, a name and two buttons. The download
 * and details buttons each report the row's position to their own callback.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class General_AgreementAttachmentViewHolder : RecyclerView.ViewHolder
    {
        public ImageView thumbnailImageView { get; private set; }
        public TextView nameTextView { get; private set; }
        public ImageButton downloadAttachmentImageButton { get; private set; }
        public ImageButton viewAttachmentDetailsImageButton { get; private set; }

        public General_AgreementAttachmentViewHolder(View itemView,
                                       Action<int> Downloadlistener, Action<int> DetailsListener) : base(itemView)
        {
            thumbnailImageView = itemView.FindViewById<ImageView>(Resource.Id.agreementAttachmentThumbnail);
            nameTextView = itemView.FindViewById<TextView>(Resource.Id.agreementAttachmentName);
            downloadAttachmentImageButton = itemView.FindViewById<ImageButton>(Resource.Id.agreementAttachmentDownloadImageView);
            viewAttachmentDetailsImageButton = itemView.FindViewById<ImageButton>(Resource.Id.agreementAttachmentDetailsImageView);

            // Both handlers read AdapterPosition at tap time, so a recycled holder reports its
            // current item. The two buttons stay separate, so a tap on one never fires the other's
            // callback.
            downloadAttachmentImageButton.Click += (d, e) => Downloadlistener(base.AdapterPosition);
            viewAttachmentDetailsImageButton.Click += (d, e) => DetailsListener(base.AdapterPosition);
        }
    } 
}
