/*
 * Holds the four text views of an agreement card, so the adapter can fill them on each bind
 * without looking them up again.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Agreement card of the claims lists; a tap anywhere on the card reports its position.
    /// </summary>
    public class Claim_AgreementViewHolder : RecyclerView.ViewHolder
    {
        public TextView customerNameTextView { get; private set; }
        public TextView agreementNumberTextView { get; private set; }
        public TextView productFamilyTextView { get; private set; }
        public TextView contractStatusTextView { get; private set; }

        public Claim_AgreementViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            this.customerNameTextView = itemView.FindViewById<TextView>(Resource.Id.agreementCustomerNameTextView);
            this.agreementNumberTextView = itemView.FindViewById<TextView>(Resource.Id.agreementNumberTextView);
            this.productFamilyTextView = itemView.FindViewById<TextView>(Resource.Id.agreementProductFamilyTextView);
            this.contractStatusTextView = itemView.FindViewById<TextView>(Resource.Id.agreementContractStatusTextView);

            // AdapterPosition is read when the click happens, so a reused card reports the row it
            // shows at that moment; while the list is being laid out again it can be
            // RecyclerView.NoPosition (-1).
            itemView.Click += (d, e) => listener(base.AdapterPosition);
        }
    }
}
