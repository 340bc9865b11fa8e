/*
 * Caches the seven text views of one redeemed-service row, looked up once so that binding only
 * sets text.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// One redeemed PPM service.
    /// </summary>
    public class PPM_RedemptionViewHolder : RecyclerView.ViewHolder
    {
        public TextView serviceDescriptionTextView { get; private set; }
        public TextView claimDateTextView { get; private set; }
        public TextView dateUsedTextView { get; private set; }
        public TextView mileageTextView { get; private set; }
        public TextView roNumberTextView { get; private set; }
        public TextView totalValueTextView { get; private set; }
        public TextView upsoldValueTextView { get; private set; }

        /// <summary>
        /// Each FindViewById searches only this row's view, so the ppm ids reused by the service
        /// and footer rows resolve to this row's own widgets; an id the layout lacks gives a null
        /// property.
        /// </summary>
        public PPM_RedemptionViewHolder(View itemView) : base(itemView)
        {
            this.serviceDescriptionTextView = itemView.FindViewById<TextView>(Resource.Id.ppmServiceDescriptionTextView);
            this.claimDateTextView = itemView.FindViewById<TextView>(Resource.Id.ppmClaimDateTextView);
            this.dateUsedTextView = itemView.FindViewById<TextView>(Resource.Id.ppmDateUsedTextView);
            this.mileageTextView = itemView.FindViewById<TextView>(Resource.Id.ppmMileageTextView);
            this.roNumberTextView = itemView.FindViewById<TextView>(Resource.Id.ppmRONumberTextView);
            this.totalValueTextView = itemView.FindViewById<TextView>(Resource.Id.ppmTotalValueTextView);
            this.upsoldValueTextView = itemView.FindViewById<TextView>(Resource.Id.ppmUpsoldValueTextView);
        }
    }
}
