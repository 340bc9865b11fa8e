using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Widget;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
	/// <summary>
	/// Tab listener for the service and redemption history list; it only acts when a tab is
	/// unselected, so the refresh runs as the selection moves away from the old tab.
	/// </summary>
	public class PPMHistoryTabLayoutListener : Java.Lang.Object, TabLayout.IOnTabSelectedListener
	{
		RecyclerView.Adapter _adapter;
		Agreement _agreement;

		public PPMHistoryTabLayoutListener(RecyclerView.Adapter adapter, Agreement agreement)
		{
			// Set up
			_adapter = adapter;
			_agreement = agreement;
		}

		public void OnTabReselected(TabLayout.Tab tab)
		{
		}

		public void OnTabSelected(TabLayout.Tab tab)
		{
		}

		public void OnTabUnselected(TabLayout.Tab tab)
		{
			// Show the proper information: the newly selected list, whose row count may differ
			// from the old one's
			_adapter.NotifyDataSetChanged();
		}
	}
}
