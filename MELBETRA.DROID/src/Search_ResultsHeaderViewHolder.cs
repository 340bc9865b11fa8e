/*
 * Row holder with one text view that shows the search results header text.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
    public class Search_ResultsHeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView searchResultsTextView { get; private set; }

        public Search_ResultsHeaderViewHolder(View itemView) : base(itemView)
        {
            this.searchResultsTextView = itemView.FindViewById<TextView>(Resource.Id.searchResultTextView);

        }
    }
}
