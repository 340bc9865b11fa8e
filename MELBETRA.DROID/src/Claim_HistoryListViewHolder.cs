using Android.Views;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Row holding the nested claim history list; same shape as the complaint history row.
    /// </summary>
    public class Claim_HistoryListViewHolder : Claim_ComplaintHistoryListViewHolder
    {
        public Claim_HistoryListViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
