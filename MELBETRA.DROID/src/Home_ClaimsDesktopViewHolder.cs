/*
 * Holds the clickable frame of the claims-desktop row and reports taps on it to a listener
 * supplied by the adapter.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class Home_ClaimsDesktopViewHolder : RecyclerView.ViewHolder
    {
        public FrameLayout viewClaimsDesktopFrameLayout { get; private set; }

        public Home_ClaimsDesktopViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            viewClaimsDesktopFrameLayout = itemView.FindViewById<FrameLayout>(Resource.Id.claims_tableViewCell_viewClaimsDesktop_frameLayout);
            // AdapterPosition is read when the click happens, so the listener gets the row's
            // position at that moment.
            viewClaimsDesktopFrameLayout.Click += (object d, EventArgs e) => { listener(base.AdapterPosition); };
        }
    }
}
