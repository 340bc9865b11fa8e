/*
 * Row holder for a single-message row shown when a list has nothing to display.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class General_NoResultsViewHolder : RecyclerView.ViewHolder
    {
        public TextView noResultsTextView { get; private set; }

        public General_NoResultsViewHolder(View itemView) : base(itemView)
        {
            this.noResultsTextView = itemView.FindViewById<TextView>(Resource.Id.noResultsRowTextView);
        }
    }
}
