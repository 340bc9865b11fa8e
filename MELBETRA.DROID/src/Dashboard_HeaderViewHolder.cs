/*
 * Holds the title text view of a dashboard header row, found once when the holder is made so that
 * binding a row needs no lookup.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class Dashboard_HeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView headerTitleTextView;

        public Dashboard_HeaderViewHolder(View itemView) : base(itemView)
        {
            headerTitleTextView = itemView.FindViewById<TextView>(Resource.Id.headerTitleTextView);
        }
    }
}
