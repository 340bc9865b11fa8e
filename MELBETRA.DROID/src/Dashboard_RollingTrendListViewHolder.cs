/*
 * Passes the item view unchanged to Dashboard_ListViewHolder and adds no members of its own.
 */
using Android.Views;
using MELBETRA.DROID.Classes;

namespace MELBETRA.DROID
{
    public class Dashboard_RollingTrendListViewHolder : Dashboard_ListViewHolder
    {
        public Dashboard_RollingTrendListViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
