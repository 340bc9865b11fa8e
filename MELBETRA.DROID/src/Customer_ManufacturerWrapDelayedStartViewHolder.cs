/*
 * Row holder that finds the disclaimer text view once, when the row view is created, so binding
 * code can set its text directly.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
	public class Customer_ManufacturerWrapDelayedStartViewHolder : RecyclerView.ViewHolder
	{
		public TextView disclaimerTextView { get; private set; }

		public Customer_ManufacturerWrapDelayedStartViewHolder(View itemView) : base(itemView)
		{
			disclaimerTextView = itemView.FindViewById<TextView>(Resource.Id.disclaimer_TextView);
		}
	}
}
