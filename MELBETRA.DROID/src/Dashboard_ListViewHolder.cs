using Android.Views;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID.Classes
{
    /// <summary>
    /// Dashboard card holding a nested list; the adapters tell the cards apart by the exact
    /// subclass type.
    /// </summary>
    public class Dashboard_ListViewHolder : RecyclerView.ViewHolder
    {
        public RecyclerView recyclerView;

        public Dashboard_ListViewHolder(View itemView) : base(itemView)
        {
            recyclerView = itemView.FindViewById<RecyclerView>(Resource.Id.dashboardListRecyclerView);
        }
    }
}
