using Android.Views;

namespace MELBETRA.DROID.Controls
{
    /// <summary>
    /// Row holding a nested RecyclerView for maintenance card number search results; same layout as the customer row.
    /// </summary>
    public class Search_CardListViewHolder : Search_CustomerListViewHolder
    {
        public Search_CardListViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
