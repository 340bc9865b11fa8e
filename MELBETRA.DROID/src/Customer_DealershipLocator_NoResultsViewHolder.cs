using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// The locator's empty-list row, with the button that finds the nearest dealership.
    /// </summary>
    public class Customer_DealershipLocator_NoResultsViewHolder : General_NoResultsViewHolder
    {
        public Button searchButton { get; private set; }

        public Customer_DealershipLocator_NoResultsViewHolder(View itemView) : base(itemView)
        {
            this.searchButton = itemView.FindViewById<Button>(Resource.Id.dealershipLocator_noResultsSearchButton);
        }
    }
}
