using Android.Views;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Row holding a nested RecyclerView for VIN search results; same layout as the customer row.
    /// </summary>
    public class Search_VinListViewHolder : Search_CustomerListViewHolder
    {
        public Search_VinListViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
