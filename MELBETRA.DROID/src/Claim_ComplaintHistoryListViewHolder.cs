/*
 * Wraps a row whose body is a nested RecyclerView, so the outer adapter can give that inner list
 * its own adapter.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class Claim_ComplaintHistoryListViewHolder : RecyclerView.ViewHolder
    {
        public RecyclerView recyclerView;

        public Claim_ComplaintHistoryListViewHolder(View itemView) : base(itemView)
        {
            recyclerView = itemView.FindViewById<RecyclerView>(Resource.Id.complaintHistoryRecyclerView);
        }
    }
}
