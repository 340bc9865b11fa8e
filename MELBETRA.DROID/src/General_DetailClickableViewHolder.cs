/*
 * Row holder with title and detail text views. A click anywhere on the row calls the listener with
 * the holder's adapter position, read when the click happens rather than when the holder is
 * created.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID 
{
	public class General_DetailClickableViewHolder : RecyclerView.ViewHolder
	{
		public TextView titleTextView;
		public TextView detailTextView;
		
		public General_DetailClickableViewHolder(View itemView, Action<int> listener)
			: base (itemView)
		{
			titleTextView = itemView.FindViewById<TextView>(Resource.Id.title_TextView);
			detailTextView = itemView.FindViewById<TextView> (Resource.Id.detail_TextView);

			itemView.Click += (d, e) => listener(AdapterPosition);
		}
	}
}
