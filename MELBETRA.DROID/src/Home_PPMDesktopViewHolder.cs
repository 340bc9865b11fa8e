/*
 * Holds the clickable frame of the PPM-desktop row and reports taps on it to a listener supplied
 * by the adapter.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class Home_PPMDesktopViewHolder : RecyclerView.ViewHolder
    {
        public FrameLayout viewPPMDesktopFrameLayout { get; private set; }

        public Home_PPMDesktopViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            viewPPMDesktopFrameLayout = itemView.FindViewById<FrameLayout>(Resource.Id.ppm_tableViewCell_viewPPMDesktop_frameLayout);
            // AdapterPosition is read at click time, so the listener receives the row's current
            // position.
            viewPPMDesktopFrameLayout.Click += (object d, EventArgs e) => { listener(base.AdapterPosition); };
        }
    }
}
