/*
 * Holds the clickable frame of the dashboard row and reports taps on it to a listener supplied by
 * the adapter.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class Home_DashboardViewHolder : RecyclerView.ViewHolder
    {
        public FrameLayout viewDashboardFrameLayout { get; private set; }

        public Home_DashboardViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            viewDashboardFrameLayout = itemView.FindViewById<FrameLayout>(Resource.Id.dashboard_tableViewCell_viewDashboard_frameLayout);
            // AdapterPosition is read at click time, so the listener receives the row's current
            // position.
            viewDashboardFrameLayout.Click += (object d, EventArgs e) => { listener(base.AdapterPosition); };
        }
    }
}
