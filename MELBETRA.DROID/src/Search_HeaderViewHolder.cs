/*
 * Row holder for a search section header, with a title, a "show more" button and a frame layout.
 * Taps on the header row are reported by position.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class Search_HeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView headerTextView { get; private set; }
        public Button headerShowMoreButton { get; private set; }
        public FrameLayout headerFrameLayout { get; private set; }

        public Search_HeaderViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            this.headerTextView = itemView.FindViewById<TextView>(Resource.Id.searchListHeaderTextView);
            this.headerShowMoreButton = itemView.FindViewById<Button>(Resource.Id.searchListHeaderShowMoreButton);
            this.headerFrameLayout = itemView.FindViewById<FrameLayout>(Resource.Id.searchListHeaderFrameLayout);

            // The handler is on the whole row, not on headerShowMoreButton. If the button should
            // act on its own, it needs its own handler. The position is read when the tap happens.
            itemView.Click += (d, e) => listener(base.AdapterPosition);
        }
    }
}
