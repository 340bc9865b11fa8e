using Android.Views;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// PPM history card: the AVAILABLE/REDEMPTIONS tabs and the nested list they switch.
    /// </summary>
    public class PPM_HistoryListViewHolder : RecyclerView.ViewHolder
    {
        public TabLayout tabLayout { get; private set; }
        public RecyclerView recyclerView { get; private set; }

        public PPM_HistoryListViewHolder(View itemView) : base(itemView)
        {
            this.tabLayout = itemView.FindViewById<TabLayout>(Resource.Id.ppmHistoryTabLayout);
            this.recyclerView = itemView.FindViewById<RecyclerView>(Resource.Id.ppmHistoryRecyclerView);
        }
    }
}
