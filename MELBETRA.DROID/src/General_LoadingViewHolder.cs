/*
 * Row holder for a loading row, whose progress bar is found by the confirmationProgressBar id in
 * the row layout.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
    public class General_LoadingViewHolder : RecyclerView.ViewHolder
    {
        public ProgressBar progressBar { get; private set; }

        public General_LoadingViewHolder(View itemView) : base(itemView)
        {
            this.progressBar = itemView.FindViewById<ProgressBar>(Resource.Id.confirmationProgressBar);
        }
    }
}
