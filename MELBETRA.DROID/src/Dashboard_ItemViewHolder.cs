using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Title and value row that does not respond to taps; same ids as
    /// General_DetailClickableViewHolder.
    /// </summary>
    public class Dashboard_ItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView titleTextView;
        public TextView detailTextView;

        public Dashboard_ItemViewHolder(View itemView) : base(itemView)
        {
            titleTextView = itemView.FindViewById<TextView>(Resource.Id.title_TextView);
            detailTextView = itemView.FindViewById<TextView>(Resource.Id.detail_TextView);
        }
    }
}
