/*
 * Caches the five text views of the available-services subtotal row, each looked up once in the
 * row's own view.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Subtotal row under the available PPM services.
    /// </summary>
    public class PPM_ServiceFooterViewHolder : RecyclerView.ViewHolder
    {
        public TextView servicesTotalTextView { get; private set; }
        public TextView planServicesTextView { get; private set; }
        public TextView quantityRedeemedTextView { get; private set; }
        public TextView servicesAvailableTextView { get; private set; }
        public TextView totalValueTextView { get; private set; }

        /// <summary>
        /// Lookups stay inside itemView, so ids shared with PPM_ServiceViewHolder, such as
        /// ppmPlanServicesTextView, find this footer's widgets; a missing id leaves its property
        /// null.
        /// </summary>
        public PPM_ServiceFooterViewHolder(View itemView) : base(itemView)
        {
            this.servicesTotalTextView = itemView.FindViewById<TextView>(Resource.Id.ppmServicesTotalTextView);
            this.planServicesTextView = itemView.FindViewById<TextView>(Resource.Id.ppmPlanServicesTextView);
            this.quantityRedeemedTextView = itemView.FindViewById<TextView>(Resource.Id.ppmQuantityRedeemedTextView);
            this.servicesAvailableTextView = itemView.FindViewById<TextView>(Resource.Id.ppmServicesAvailableTextView);
            this.totalValueTextView = itemView.FindViewById<TextView>(Resource.Id.ppmTotalValueTextView);
        }
    }
}
