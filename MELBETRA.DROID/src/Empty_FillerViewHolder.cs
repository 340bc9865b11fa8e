/*
 * Row holder for a filler row; it holds no child views.
 */
using Android.Support.V7.Widget;
using Android.Views;

namespace MELBETRA.DROID
{
	public class Empty_FillerViewHolder : RecyclerView.ViewHolder
	{
		public Empty_FillerViewHolder(View itemView) : base(itemView)
		{
		}
	}
}
