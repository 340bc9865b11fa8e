using Android.Views;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Static header row above the claim history.
    /// </summary>
    public class Claim_HistoryHeaderViewHolder : RecyclerView.ViewHolder
    {
        public Claim_HistoryHeaderViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
