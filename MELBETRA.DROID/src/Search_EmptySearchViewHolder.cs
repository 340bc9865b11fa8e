/*
 * Row holder with one message text view, used for an empty search list item.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
    public class Search_EmptySearchViewHolder : RecyclerView.ViewHolder
    {
        public TextView messageTextView;

        public Search_EmptySearchViewHolder(View itemView) : base(itemView)
        {
            messageTextView = itemView.FindViewById<TextView>(Resource.Id.emptySearchListItemTextView);

        }
    }
}
