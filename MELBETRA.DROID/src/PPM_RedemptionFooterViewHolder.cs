/*
 * Caches the five text views of the redemptions subtotal row, each looked up once by id in the
 * row's own view.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Subtotal row under the redeemed PPM services.
    /// </summary>
    public class PPM_RedemptionFooterViewHolder : RecyclerView.ViewHolder
    {
        public TextView redemptionsTotalTextView { get; private set; }
        public TextView totalRedemptionsTextView { get; private set; }
        public TextView totalValueTextView { get; private set; }
        public TextView totalUpsoldTextView { get; private set; }
        public TextView lastRedeemedTextView { get; private set; }

        /// <summary>
        /// Lookups are scoped to itemView, so ids shared with other PPM rows, such as
        /// ppmTotalValueTextView, do not clash; an id absent from the inflated layout leaves that
        /// property null.
        /// </summary>
        public PPM_RedemptionFooterViewHolder(View itemView) : base(itemView)
        {
            this.redemptionsTotalTextView = itemView.FindViewById<TextView>(Resource.Id.ppmRedemptionsTotalTextView);
            this.totalRedemptionsTextView = itemView.FindViewById<TextView>(Resource.Id.ppmTotalRedemptionsTextView);
            this.totalValueTextView = itemView.FindViewById<TextView>(Resource.Id.ppmTotalValueTextView);
            this.totalUpsoldTextView = itemView.FindViewById<TextView>(Resource.Id.ppmTotalUpsoldTextView);
            this.lastRedeemedTextView = itemView.FindViewById<TextView>(Resource.Id.ppmLastRedeemedTextView);
        }
    }
}
