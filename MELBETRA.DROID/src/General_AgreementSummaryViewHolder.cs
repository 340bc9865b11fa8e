/*
 * Holds the nineteen text views of the agreement summary row. They cover the customer and dealer,
 * the contract and plan, the vehicle, and the key dates. The adapter sets their text on bind.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class General_AgreementSummaryViewHolder : RecyclerView.ViewHolder
    {
        public TextView customerNameTextView { get; private set; }
        public TextView dealershipTextView { get; private set; }
        public TextView phoneNumberTextView { get; private set; }
        public TextView contractStatusTextView { get; private set; }
        public TextView agreementNumberTextView { get; private set; }
        public TextView planTermTextView { get; private set; }
        public TextView planMileageTextView { get; private set; }
        public TextView planNameTextView { get; private set; }
        public TextView deductibleTextView { get; private set; }
        public TextView formNumberTextView { get; private set; }
        public TextView vinTextView { get; private set; }
        public TextView vehicleYearTextView { get; private set; }
        public TextView vehicleMakeTextView { get; private set; }
        public TextView vehicleModelTextView { get; private set; }
        public TextView odometerTextView { get; private set; }
        public TextView expirationMilesTextView { get; private set; }
        public TextView contractDateTextView { get; private set; }
        public TextView inserviceDateTextView { get; private set; }
        public TextView expirationDateTextView { get; private set; }

        /// <summary>
        /// All lookups run once when the holder is created, against the row passed in. A missing id
        /// only shows up later, as a null property when the adapter writes to it.
        /// </summary>
        public General_AgreementSummaryViewHolder(View itemView) : base(itemView)
        {
            // The phone property is bound to agreementPhoneTextView, not to an id containing
            // "PhoneNumber". Property names and ids differ in several places, so match them by
            // this mapping, not by name.
            this.customerNameTextView = itemView.FindViewById<TextView>(Resource.Id.agreementCustomerNameTextView);
            this.dealershipTextView = itemView.FindViewById<TextView>(Resource.Id.agreementDealershipTextView);
            this.phoneNumberTextView = itemView.FindViewById<TextView>(Resource.Id.agreementPhoneTextView);
            this.contractStatusTextView = itemView.FindViewById<TextView>(Resource.Id.agreementContractStatusTextView);
            this.agreementNumberTextView = itemView.FindViewById<TextView>(Resource.Id.agreementNumberTextView);
            // The plan term, mileage and name properties read the agreementTermTextView,
            // agreementMileageTextView and agreementPlanTextView ids, which have no "Plan" prefix
            // on term or mileage.
            this.planTermTextView = itemView.FindViewById<TextView>(Resource.Id.agreementTermTextView);
            this.planMileageTextView = itemView.FindViewById<TextView>(Resource.Id.agreementMileageTextView);
            this.planNameTextView = itemView.FindViewById<TextView>(Resource.Id.agreementPlanTextView);
            this.deductibleTextView = itemView.FindViewById<TextView>(Resource.Id.agreementDeductibleTextView);
            this.formNumberTextView = itemView.FindViewById<TextView>(Resource.Id.agreementFormNumberTextView);
            this.vinTextView = itemView.FindViewById<TextView>(Resource.Id.agreementVinTextView);
            // The vehicle year, make and model properties map to agreementYearTextView,
            // agreementMakeTextView and agreementModelTextView, which have no "Vehicle" in the id.
            this.vehicleYearTextView = itemView.FindViewById<TextView>(Resource.Id.agreementYearTextView);
            this.vehicleMakeTextView = itemView.FindViewById<TextView>(Resource.Id.agreementMakeTextView);
            this.vehicleModelTextView = itemView.FindViewById<TextView>(Resource.Id.agreementModelTextView);
            this.odometerTextView = itemView.FindViewById<TextView>(Resource.Id.agreementOdometerTextView);
            this.expirationMilesTextView = itemView.FindViewById<TextView>(Resource.Id.agreementExpirationMilesTextView);
            // Three separate dates follow: the contract date, the in-service date and the
            // expiration date. Each has its own view, matched to the same-named id.
            this.contractDateTextView = itemView.FindViewById<TextView>(Resource.Id.agreementContractDateTextView);
            this.inserviceDateTextView = itemView.FindViewById<TextView>(Resource.Id.agreementInserviceDateTextView);
            this.expirationDateTextView = itemView.FindViewById<TextView>(Resource.Id.agreementExpirationDateTextView);
        }
    }
}
