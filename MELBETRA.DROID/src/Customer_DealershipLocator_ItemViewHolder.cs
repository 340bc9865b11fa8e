/*
 * Binds one dealership to a locator row and turns taps on the row and its two buttons into
 * position callbacks, so the adapter can look up the dealership by index. The handlers are
 * attached once, when the holder is built, and read AdapterPosition only when fired, so they still
 * report the right row after the holder is recycled.
 */
using System;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    /// <summary>
    /// One dealership of the locator's list. The row, its call button and its directions button
    /// report the row's adapter position to their listeners.
    /// </summary>
    public class Customer_DealershipLocator_ItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView nameTextView { get; private set; }
        public TextView addressTextView { get; private set; }
        public TextView phoneTextView { get; private set; }

        public Customer_DealershipLocator_ItemViewHolder(View itemView, Action<int> listener, Action<int> callListener, Action<int> directionsListener) : base(itemView)
        {
            nameTextView = itemView.FindViewById<TextView>(Resource.Id.dealershipLocatorItem_nameTextView);
            addressTextView = itemView.FindViewById<TextView>(Resource.Id.dealershipLocatorItem_addressTextView);
            phoneTextView = itemView.FindViewById<TextView>(Resource.Id.dealershipLocatorItem_phoneTextView);

            itemView.Click += (d, e) => listener(AdapterPosition);
            // The buttons handle their own clicks, so a tap on a button does not also fire the
            // row's click.
            itemView.FindViewById<Button>(Resource.Id.dealershipLocatorItem_callButton).Click += (d, e) => callListener(AdapterPosition);
            itemView.FindViewById<Button>(Resource.Id.dealershipLocatorItem_directionsButton).Click += (d, e) => directionsListener(AdapterPosition);
        }

        public void UpdateViews(Activity activity, Dealership dealership)
        {
            nameTextView.Text = dealership.Name;
            addressTextView.Text = dealership.Address;
            // The same ten-digit rule as the location screen: 5551234567 shows as (555)-123-4567,
            // and anything else shows as stored.
            phoneTextView.Text = dealership.Phone.Length == 10 ? string.Format("({0})-{1}-{2}", dealership.Phone.Substring(0, 3), dealership.Phone.Substring(3, 3), dealership.Phone.Substring(6, 4)) : dealership.Phone;
        }
    }
}
