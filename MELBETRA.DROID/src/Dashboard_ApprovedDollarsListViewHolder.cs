/*
 * Passes the item view unchanged to Dashboard_ListViewHolder and adds no members of its own.
 */
using Android.Views;
using MELBETRA.DROID.Classes;

namespace MELBETRA.DROID
{
    public class Dashboard_ApprovedDollarsListViewHolder : Dashboard_ListViewHolder
    {
        public Dashboard_ApprovedDollarsListViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
