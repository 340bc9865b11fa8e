using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Row whose frame receives a chart built at bind time.
    /// </summary>
    public class Dashboard_GraphViewHolder : RecyclerView.ViewHolder
    {
        public FrameLayout graphFrameLayout;

        public Dashboard_GraphViewHolder(View itemView) : base(itemView)
        {
            graphFrameLayout = itemView.FindViewById<FrameLayout>(Resource.Id.graphFrameLayout);
        }
    }
}
