/*
 * Row holder for a filter entry with title and detail text, where a tap anywhere on the row is
 * reported by position.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class Filter_ItemClickableViewHolder : RecyclerView.ViewHolder
    {
        public TextView titleTextView;
        public TextView detailTextView;

        public Filter_ItemClickableViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            titleTextView = itemView.FindViewById<TextView>(Resource.Id.filterRowTitleTextView);
            detailTextView = itemView.FindViewById<TextView>(Resource.Id.filterRowDetailTextView);

            // AdapterPosition is read when the click happens, not at construction, so the index
            // stays correct after this holder is rebound to another item.
            itemView.Click += (d, e) => listener(base.AdapterPosition);
        }
    }
}
