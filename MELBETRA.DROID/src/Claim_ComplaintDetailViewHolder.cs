/*
 * Holds the six text views of one complaint-detail row, so a RecyclerView adapter can fill in the
 * complaint number, assembly, component and the parts, labor and other amounts without looking
 * views up again on each bind.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Util;

namespace MELBETRA.DROID
{
    public class Claim_ComplaintDetailViewHolder : RecyclerView.ViewHolder
    {
        public TextView complaintNumberTextView { get; private set; }
        public TextView partsAmountTextView { get; private set; }
        public TextView assemblyTextView { get; private set; }
        public TextView laborAmountTextView { get; private set; }
        public TextView componentTextView { get; private set; }
        public TextView otherAmountTextView { get; private set; }

        /// <summary>
        /// Each view is looked up once, against this row's own layout. FindViewById returns null
        /// when the inflated layout lacks that id, and the property then stays null, so a layout
        /// and this holder must change together.
        /// </summary>
        public Claim_ComplaintDetailViewHolder(View itemView) : base(itemView)
        {
            this.complaintNumberTextView = itemView.FindViewById<TextView>(Resource.Id.claimComplaintDetailsComplaintNumberTextView);
            this.partsAmountTextView = itemView.FindViewById<TextView>(Resource.Id.claimComplaintDetailsPartsAmountTextView);
            this.assemblyTextView = itemView.FindViewById<TextView>(Resource.Id.claimComplaintDetailsAssemblyTextView);
            this.laborAmountTextView = itemView.FindViewById<TextView>(Resource.Id.claimComplaintDetailsLaborAmountTextView);
            this.componentTextView = itemView.FindViewById<TextView>(Resource.Id.claimComplaintDetailsComponentTextView);
            this.otherAmountTextView = itemView.FindViewById<TextView>(Resource.Id.claimComplaintDetailsOtherAmountTextView);
        }
    }
}
