/*
 * Holds the views of one card item in a RecyclerView that has both a front and a back face. It
 * looks them up once, in the constructor, so an adapter can bind data and attach handlers without
 * searching the layout again. Both card views, the ViewFlipper and a nested RecyclerView are all
 * found inside the same item view. The whole flippable card is therefore one list item.
 */
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
	/// <summary>
	/// The setters are private, so each property keeps the reference found at construction, and a
	/// recycled holder reuses those references when it is rebound.
	/// </summary>
	public class Customer_PPMCard_PassViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
	{
		//Attrivutes
		public TextView dealershipNumberTextView { get; private set; }

		public TextView makeTextView { get; private set; }
		public TextView modelTextView { get; private set; }
		public TextView yearTextView { get; private set; }
		public TextView barcodeTextView { get; private set; }

		public ImageButton informationImageButton { get; private set; }

		public Button closeBackButton { get; private set; }

		public ImageView stripImageView { get; private set; }

		public FrameLayout barcodeFrameLayout { get; private set; }

		public LinearLayout ppmCardInnerLinearLayout { get; private set; }
		public LinearLayout ppmCardBackInnerLinearLayout { get; private set; }

		public LinearLayout ppmCardRootLinearLayout { get; private set; }

		public Android.Support.V7.Widget.CardView ppmCardView { get; private set; }
		public Android.Support.V7.Widget.CardView ppmBackCardView { get; private set; }

		public ViewFlipper ppmCardViewFlipper { get; private set; }

		public Android.Support.V7.Widget.RecyclerView ppmCardBackRecyclerView { get; private set; }

		//Constructor
		public Customer_PPMCard_PassViewHolder(View itemView) : base(itemView)
		{
			//Find the view from the card layout 
			dealershipNumberTextView = itemView.FindViewById<TextView>(Resource.Id.customerPPMDealerinformdealershipNumberTextView);
			// FindViewById searches only this item view's subtree. Ids shared with the
			// registration holder therefore resolve within whichever card layout was inflated, and
			// an id absent from that layout leaves its property null.
			makeTextView = itemView.FindViewById<TextView>(Resource.Id.customerPPMDealerinformMakeTextView);
			modelTextView = itemView.FindViewById<TextView>(Resource.Id.customerPPMDealerinformModelTextView);
			yearTextView = itemView.FindViewById<TextView>(Resource.Id.customerPPMDealerinformYearTextView);
			barcodeTextView = itemView.FindViewById<TextView>(Resource.Id.ppmBarcodeTextView);

			informationImageButton = itemView.FindViewById<ImageButton>(Resource.Id.customerPPMDealerinformationImageButton);

			closeBackButton = itemView.FindViewById<Button>(Resource.Id.customerPPMDealerinformStatsCloseButton);

			stripImageView = itemView.FindViewById<ImageView>(Resource.Id.customerPpmCardCutImageView);

			barcodeFrameLayout = itemView.FindViewById<FrameLayout>(Resource.Id.ppmInformationConfirmationFrameLayout);

			ppmCardInnerLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.ppmCardInnerLinearLayout);
			ppmCardBackInnerLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.customerPPMDealerInfoStatsInnerLinearLayout);
			ppmCardRootLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.ppmCardRootLinearLayout);

			ppmCardView = itemView.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.ppmCardCardView);
			ppmBackCardView = itemView.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.customerPPMDealerinformStatsCardView);

			// The flipper and the nested RecyclerView are only located here. Switching the
			// displayed child and giving the list a layout manager and adapter are left to the
			// code that binds this holder.
			ppmCardViewFlipper = itemView.FindViewById<ViewFlipper>(Resource.Id.ppmCardViewFlipper);
			ppmCardBackRecyclerView = itemView.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.customerPPMDealerinformStatsRecyclerView);
		}
	}
}
