/*
 * Caches the three text views of an agreement row and turns a tap anywhere on the row into a call
 * of the given listener with the row's adapter position.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Agreement row of the PPM lists; a tap anywhere on the row reports its position.
    /// </summary>
    public class PPM_AgreementViewHolder : RecyclerView.ViewHolder
    {
        public TextView customerNameTextView { get; private set; }
        public TextView agreementNumberTextView { get; private set; }
        public TextView productNameTextView { get; private set; }

        public PPM_AgreementViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            this.customerNameTextView = itemView.FindViewById<TextView>(Resource.Id.agreementCustomerNameTextView);
            this.agreementNumberTextView = itemView.FindViewById<TextView>(Resource.Id.agreementNumberTextView);
            this.productNameTextView = itemView.FindViewById<TextView>(Resource.Id.agreementProductNameTextView);

            // AdapterPosition is read at tap time, not at construction, so a reused holder reports
            // the row it shows now; during an adapter update it can be NoPosition (-1).
            itemView.Click += (d, e) => listener(base.AdapterPosition);
        }
    }
}
