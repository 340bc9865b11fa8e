/*
 * Caches the eight text views of a claim row once per inflated layout. Binding code sets their
 * text, and a row click passes the row's current adapter position to the listener given by whoever
 * creates the holder.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// One claim row of the claim history; a tap on the row reports its position.
    /// </summary>
    public class Claim_DetailViewHolder : RecyclerView.ViewHolder
    {
        public TextView claimAmountTextView { get; private set; }
        public TextView claimNumberTextView { get; private set; }
        public TextView claimStatusTextView { get; private set; }
        public TextView lossDateTextView { get; private set; }
        public TextView odometerTextView { get; private set; }
        public TextView paidAmountTextView { get; private set; }
        public TextView paidDateTextView { get; private set; }
        public TextView repairFacilityTextView { get; private set; }

        /// <summary>
        /// The listener may do nothing; the claim details screen passes an empty one, so taps on
        /// its row are ignored.
        /// </summary>
        public Claim_DetailViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            this.claimAmountTextView = itemView.FindViewById<TextView>(Resource.Id.claimAmountTextView);
            this.claimNumberTextView = itemView.FindViewById<TextView>(Resource.Id.claimNumberTextView);
            this.claimStatusTextView = itemView.FindViewById<TextView>(Resource.Id.claimStatusTextView);
            this.lossDateTextView = itemView.FindViewById<TextView>(Resource.Id.claimLossDateTextView);
            this.odometerTextView = itemView.FindViewById<TextView>(Resource.Id.claimOdometerTextView);
            this.paidAmountTextView = itemView.FindViewById<TextView>(Resource.Id.claimPaidAmountTextView);
            this.paidDateTextView = itemView.FindViewById<TextView>(Resource.Id.claimPaidDateTextView);
            this.repairFacilityTextView = itemView.FindViewById<TextView>(Resource.Id.claimRepairFacilityTextView);

            // The position is looked up at click time, so a holder recycled for another row needs
            // no new handler; this handler stays attached for the holder's whole life.
            itemView.Click += (d, e) => listener(base.AdapterPosition);
        }
    }
}
