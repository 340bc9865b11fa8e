using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// The customer's agreement summary: the general summary row plus state/ZIP and plan type.
    /// </summary>
    public class Customer_AgreementSummaryViewHolder : General_AgreementSummaryViewHolder
    {
        public TextView stateZipTextView { get; private set; }
        public TextView planTypeTextView { get; private set; }

        public Customer_AgreementSummaryViewHolder(View itemView) : base(itemView)
        {
            this.stateZipTextView = itemView.FindViewById<TextView>(Resource.Id.agreementStateZipTextView);
            this.planTypeTextView = itemView.FindViewById<TextView>(Resource.Id.agreementPlanTypeTextView);
        }
    }
}
