/*
 * Passes the item view unchanged to Dashboard_ListViewHolder and adds nothing of its own.
 */
using Android.Views;
using MELBETRA.DROID.Classes;

namespace MELBETRA.DROID
{
    public class Dashboard_TopFiveListViewHolder : Dashboard_ListViewHolder
    {
        public Dashboard_TopFiveListViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
