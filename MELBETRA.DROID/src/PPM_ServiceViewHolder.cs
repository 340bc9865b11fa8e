/*
 * Caches the six text views of one available-service row so the adapter can set their text without
 * searching the view again.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// One available PPM service.
    /// </summary>
    public class PPM_ServiceViewHolder : RecyclerView.ViewHolder
    {
        public TextView serviceDescriptionTextView { get; private set; }
        public TextView expirationDateTextView { get; private set; }
        public TextView planServicesTextView { get; private set; }
        public TextView quantityRedeemedTextView { get; private set; }
        public TextView servicesAvailableTextView { get; private set; }
        public TextView totalValueTextView { get; private set; }

        /// <summary>
        /// Searches only this row's view, so ids shared with the footer rows resolve here to this
        /// row's widgets; an id the inflated layout lacks leaves that property null.
        /// </summary>
        public PPM_ServiceViewHolder(View itemView) : base(itemView)
        {
            this.serviceDescriptionTextView = itemView.FindViewById<TextView>(Resource.Id.ppmServiceDescriptionTextView);
            this.expirationDateTextView = itemView.FindViewById<TextView>(Resource.Id.ppmExpirationDateTextView);
            this.planServicesTextView = itemView.FindViewById<TextView>(Resource.Id.ppmPlanServicesTextView);
            this.quantityRedeemedTextView = itemView.FindViewById<TextView>(Resource.Id.ppmQuantityRedeemedTextView);
            this.servicesAvailableTextView = itemView.FindViewById<TextView>(Resource.Id.ppmServicesAvailableTextView);
            this.totalValueTextView = itemView.FindViewById<TextView>(Resource.Id.ppmTotalValueTextView);
        }
    }
}
