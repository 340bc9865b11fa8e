/*
 * Wraps a row holding a nested RecyclerView for customer search results, which the outer adapter
 * fills in.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class Search_CustomerListViewHolder : RecyclerView.ViewHolder
    {
        public RecyclerView recyclerView;

        public Search_CustomerListViewHolder(View itemView) : base(itemView)
        {
            recyclerView = itemView.FindViewById<RecyclerView>(Resource.Id.customerSearchListRecyclerView);
        }
    }
}
