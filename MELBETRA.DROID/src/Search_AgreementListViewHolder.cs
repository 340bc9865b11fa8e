using Android.Views;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Row holding a nested RecyclerView for agreement number search results; same layout as the customer row.
    /// </summary>
    public class Search_AgreementListViewHolder : Search_CustomerListViewHolder
    {
        public Search_AgreementListViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
