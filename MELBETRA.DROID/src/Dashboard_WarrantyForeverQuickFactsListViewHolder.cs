/*
 * Passes the item view unchanged to Dashboard_ListViewHolder and adds no members or behaviour of
 * its own.
 */
using Android.Views;
using MELBETRA.DROID.Classes;

namespace MELBETRA.DROID
{
    public class Dashboard_WarrantyForeverQuickFactsListViewHolder : Dashboard_ListViewHolder
    {
        public Dashboard_WarrantyForeverQuickFactsListViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
