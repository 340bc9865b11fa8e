/*
 * Holds the views of one registration card item in a RecyclerView, found once in the constructor
 * so an adapter can bind and wire them without repeated lookups. Many ids match those used by the
 * pass holder, so the text, strip, barcode and card views come from the same ids. In place of a
 * back side with a flipper, this holder exposes two buttons and a relative layout.
 */
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
	public class Customer_PPMCard_RegistrationViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
	{
		//Attrivutes
		public TextView dealershipNumberTextView { get; private set; }
		public TextView makeTextView { get; private set; }
		public TextView modelTextView { get; private set; }
		public TextView yearTextView { get; private set; }
		public TextView barcodeTextView { get; private set; }

		/// <summary>
		/// Neither button gets a listener here; any click handling must be attached by whoever
		/// binds this holder.
		/// </summary>
		public Button scanCardNumberButton { get; private set; }
		public Button enterCardNumberButton { get; private set; }

		public ImageView stripImageView { get; private set; }

		public FrameLayout barcodeFrameLayout { get; private set; }

		public LinearLayout ppmCardInnerLinearLayout { get; private set; }
		public LinearLayout ppmCardRootLinearLayout { get; private set; }

		public Android.Support.V7.Widget.CardView ppmCardView { get; private set; }

		public RelativeLayout ppmCardRegistrationRelativeLayout { get; private set; }

		//Constructor
		public Customer_PPMCard_RegistrationViewHolder(View itemView) : base(itemView)
		{
			//Find the view from the card layout 
			dealershipNumberTextView = itemView.FindViewById<TextView>(Resource.Id.customerPPMDealerinformdealershipNumberTextView);
			makeTextView = itemView.FindViewById<TextView>(Resource.Id.customerPPMDealerinformMakeTextView);
			modelTextView = itemView.FindViewById<TextView>(Resource.Id.customerPPMDealerinformModelTextView);
			yearTextView = itemView.FindViewById<TextView>(Resource.Id.customerPPMDealerinformYearTextView);
			barcodeTextView = itemView.FindViewById<TextView>(Resource.Id.ppmBarcodeTextView);

			// An id missing from the inflated layout leaves its property null, so changing the
			// layout can break callers that use these buttons.
			scanCardNumberButton = itemView.FindViewById<Button>(Resource.Id.customerProductdetailsscanButton);
			enterCardNumberButton = itemView.FindViewById<Button>(Resource.Id.customerProductdetailsenterButton);

			stripImageView = itemView.FindViewById<ImageView>(Resource.Id.customerPpmCardCutImageView);

			barcodeFrameLayout = itemView.FindViewById<FrameLayout>(Resource.Id.ppmInformationConfirmationFrameLayout);

			ppmCardInnerLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.ppmCardInnerLinearLayout);
			ppmCardRootLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.ppmCardRootLinearLayout);

			ppmCardView = itemView.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.ppmCardCardView);

			ppmCardRegistrationRelativeLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.customerPPMCardRegistrationRelativeLayout);
		}
	}
}
