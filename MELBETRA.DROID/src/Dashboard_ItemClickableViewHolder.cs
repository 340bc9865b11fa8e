/*
 * Passes the item view and the position listener unchanged to General_DetailClickableViewHolder,
 * adding nothing.
 */
using System;
using Android.Views;

namespace MELBETRA.DROID
{
    public class Dashboard_ItemClickableViewHolder : General_DetailClickableViewHolder
    {
        public Dashboard_ItemClickableViewHolder(View itemView, Action<int> listener) : base(itemView, listener)
        {
        }
    }
}
