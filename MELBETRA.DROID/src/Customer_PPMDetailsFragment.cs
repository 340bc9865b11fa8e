/*
 * Shows one agreement's prepaid maintenance details as a vertical list: a summary card, an
 * optional manufacturer delayed-start disclaimer, and a history card holding a nested, tabbed list
 * of available services and redemptions. When its view is created the fragment fetches the
 * agreement again through eBusinessManager.GetAgreement. While _isReloadingData is true the outer
 * adapter reports a single loading row. When the fetch returns, LoadAgreement stores the result,
 * clears the flag and refreshes the list. The outer adapter reads the fragment's _agreement and
 * _isReloadingData directly, so row count and row types follow the fragment's current state. If a
 * card is issued but has no SRP card number, the user is offered registration in a separate
 * activity, with the agreement passed as XML.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Text;
using Android.Support.V4.Content;
using Android.Support.Design.Widget;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MELBETRA.DROID
{
	public class Customer_PPMDetailsFragment : Fragment
	{
		/// <summary>
		/// Current agreement shown by every row; it is replaced by each successful fetch and read
		/// directly by PPMDetailsListAdapter.
		/// </summary>
		private Agreement _agreement;
		private RecyclerView _recyclerView;
		private RecyclerView.LayoutManager _layoutManager;
		private PPMDetailsListAdapter _adapter;
		public Agreement Agreement { get { return _agreement; } }

		/// <summary>
		/// True from the start of a fetch until its continuation runs; while it is set, RefreshData
		/// ignores new calls and the outer list shows only the loading row.
		/// </summary>
		private bool _isReloadingData;

		/// <summary>
		/// Request code for the registration activity; that activity is started through the host
		/// activity, so the result with this code arrives there.
		/// </summary>
		private const int PPMCARD_REGISTRATION_REQUEST_CODE = 0;
		private const string AGREEMENT_XML_KEY = "AGREEMENT_XML";
		
		/// <summary>
		/// The agreement is kept in a field and in the saved state, so a fragment recreated by the
		/// system gets it back in OnCreate.
		/// </summary>
		public static Customer_PPMDetailsFragment NewInstance(Agreement agreement)
		{
			var fragment = new Customer_PPMDetailsFragment();
			fragment._agreement = agreement;
			return fragment;
		}

		/// <summary>
		/// The agreement is read back only when NewInstance did not set it and a saved state
		/// exists; on first creation savedInstanceState is null and the field keeps what
		/// NewInstance put there.
		/// </summary>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			if (_agreement == null && savedInstanceState != null)
			{
				_agreement = (Agreement)new XmlSerializer(typeof(Agreement)).Deserialize(new StringReader(savedInstanceState.GetString(AGREEMENT_XML_KEY)));
			}
		}

		/// <summary>
		/// Writes the whole agreement as XML under AGREEMENT_XML_KEY each time state is saved,
		/// which is what OnCreate reads back.
		/// </summary>
		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			StringWriter xml = new StringWriter();
			new XmlSerializer(typeof(Agreement)).Serialize(xml, _agreement);
			outState.PutString(AGREEMENT_XML_KEY, xml.ToString());
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.General_GenericRecyclerViewLayout, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			// SetRecyclerView must run before RefreshData, because both outcomes of the fetch call
			// _adapter.NotifyDataSetChanged.
			SetRecyclerView(view);
			RefreshData();
		}

		private void SetRecyclerView(View view)
		{
			_recyclerView = view.FindViewById<RecyclerView>(Resource.Id.general_genericRecyclerView_recyclerView);
			_layoutManager = new LinearLayoutManager(Activity);
			_adapter = new PPMDetailsListAdapter(this);

			_recyclerView.SetLayoutManager(_layoutManager);
			_recyclerView.SetAdapter(_adapter);
		}

		/// <summary>
		/// Starts one fetch at a time: a call made while _isReloadingData is true does nothing, so
		/// an agreement stored by UpdateAgreement during a fetch is shown but not fetched again.
		/// </summary>
		private void RefreshData()
		{
			if (!_isReloadingData)
			{
				_isReloadingData = true;
				// The continuation runs on the UI thread's context, because LoadAgreement touches
				// views and shows a dialog. A failed fetch keeps the agreement and tells the user.
				eBusinessManager.GetAgreement(_agreement).ContinueWith(arg =>
				{
					if (arg.Exception == null)
					{
						LoadAgreement(arg.Result);
					}
					else
					{
						// On failure the flag is cleared and the list is redrawn from the
						// agreement already held, then the inner exception is handed to
						// ExceptionHandler.
						_isReloadingData = false;
						_adapter.NotifyDataSetChanged();
						ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		/// <summary>
		/// Stores the agreement, starts a fetch for it, and redraws; the null check covers a call
		/// made before OnViewCreated has built the adapter.
		/// </summary>
		public void UpdateAgreement(Agreement agreement)
		{
			_agreement = agreement;
			RefreshData();
			if (_adapter != null)
			{
				_adapter.NotifyDataSetChanged();
			}
		}

		/// <summary>
		/// Called after a successful fetch. It clears the loading flag before notifying the
		/// adapter, so the notification at the end switches the list from the loading row to the
		/// agreement rows.
		/// </summary>
		private void LoadAgreement(Agreement agreement)
		{
			_isReloadingData = false;
			_agreement = agreement;

			if (_agreement != null)
			{
				if (!_agreement.Contract.IsNoCardIssued) // CARD ALREADY ISSUED
				{

					// The prompt appears only when a card is issued and SRPCardNumber is exactly
					// the empty string; a null number does not match. It appears again after every
					// successful fetch while the number stays empty.
					if (_agreement.Contract.SRPCardNumber == string.Empty)
					{

						// YES gets a null handler here and its real click handler is attached
						// after Show, because GetButton only returns the buttons of a shown
						// dialog. The dialog cannot be cancelled, so the user must pick YES or
						// LATER.
						AlertDialog.Builder builder = new AlertDialog.Builder(Activity)
						.SetTitle("Prepaid Maintenance Card Unregistered")
						.SetMessage("Would you like to register your maintenance card now?")
						.SetCancelable(false)
						.SetPositiveButton("YES", (EventHandler<DialogClickEventArgs>)null)
						.SetNegativeButton("LATER", delegate { });
						AlertDialog dialog = builder.Create();
						dialog.Show();

						Button yes = dialog.GetButton((int)DialogButtonType.Positive);
						Button no = dialog.GetButton((int)DialogButtonType.Negative);
						yes.Click += (d, e) =>
						{
							// The agreement is passed as an XML string under AGREEMENT_XML, the
							// same key Customer_DealershipLocationActivity reads.
							Intent intent = new Intent();
							XmlSerializer xs = new XmlSerializer(typeof(Agreement));
							string xml;
							using (StringWriter sw = new StringWriter())
							{
								using (XmlWriter xw = System.Xml.XmlWriter.Create(sw))
								{
									xs.Serialize(xw, _agreement);
									xml = sw.ToString();
								}
							}
							intent.PutExtra("AGREEMENT_XML", xml);
							intent.SetClass(this.Activity, typeof(Customer_PPMCard_RegistrationActivity));
							// Started through the host activity, so the registration result goes
							// to that activity's OnActivityResult with request code 0, not to this
							// fragment.
							Activity.StartActivityForResult(intent, PPMCARD_REGISTRATION_REQUEST_CODE);
							dialog.Dismiss();
						};

						no.Click += (d, e) =>
						{
							dialog.Dismiss();
						};
					}
				}
			}
			_adapter.NotifyDataSetChanged();
		}

		/// <summary>
		/// Outer list adapter. Its rows are, in order, the agreement summary, the delayed-start
		/// disclaimer when MFGTerm or MFGMiles is positive, and the history card; while a fetch
		/// runs the whole list is one loading row.
		/// </summary>
		public class PPMDetailsListAdapter : RecyclerView.Adapter
		{
			private const int VIEW_AGREEMENT_SUMMARY = 0;
			private const int VIEW_MANUFACTURER_WRAP_DELAYED_START_DISCLAIMER = 1;
			private const int VIEW_PPM_HISTORY = 2;
			private const int VIEW_LOADING = 3;

			private Customer_PPMDetailsFragment _fragment;

			public PPMDetailsListAdapter(Customer_PPMDetailsFragment fragment)
			{
				_fragment = fragment;
			}

			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				RecyclerView.ViewHolder holder;

				if (viewType == VIEW_LOADING)
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_LoadingLayout, parent, false);
					// The loading row takes the full height of the list, so the spinner fills the
					// screen instead of sitting in one short row.
					view.LayoutParameters.Height = parent.Height;
					view.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.appWhiteBackgroundColor)));
					holder = new General_LoadingViewHolder(view);
				}
				else if (viewType == VIEW_AGREEMENT_SUMMARY)
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Customer_AgreementSummaryItemCardLayout, parent, false);
					holder = new Customer_AgreementSummaryViewHolder(view);
				}
				else if (viewType == VIEW_MANUFACTURER_WRAP_DELAYED_START_DISCLAIMER)
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Customer_ManufacturerWrapDelayedStartItemCardLayout, parent, false);
					holder = new Customer_ManufacturerWrapDelayedStartViewHolder(view);
				}
				else
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PPM_HistoryItemCardLayout, parent, false);
					holder = new PPM_HistoryListViewHolder(view);
				}
				return holder;
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				// Binding picks its branch by the holder's exact runtime type, so each row type
				// and its holder class must stay paired as in OnCreateViewHolder.
				Agreement agreement = _fragment._agreement;
				Activity activity = _fragment.Activity;

				if (holder.GetType() == typeof(Customer_AgreementSummaryViewHolder))
				{
					var vh = holder as Customer_AgreementSummaryViewHolder;

					vh.customerNameTextView.Text = agreement.Customer.FullName.Trim();
					vh.dealershipTextView.Text = agreement.Contract.DealerName;
					vh.contractStatusTextView.Text = agreement.Contract.ContractStatus.ToUpper();
					vh.agreementNumberTextView.Text = agreement.Contract.AgreementNumber;
					vh.planTermTextView.Text = agreement.Contract.PlanTerm;
					vh.planMileageTextView.Text = agreement.Contract.PlanMileage;
					vh.planNameTextView.Text = agreement.Contract.ProductName;
					vh.stateZipTextView.Text = string.Format("{0}, {1}", agreement.Customer.State, agreement.Customer.Zip);
					// A 17-character VIN shows as seven x characters plus its last 10 characters,
					// so 1ABCDEF2345678901 becomes xxxxxxx2345678901; a VIN of any other length is
					// shown unchanged.
					vh.vinTextView.Text = agreement.Contract.VehicleVin.Length == 17 ? string.Format("xxxxxxx{0}", agreement.Contract.VehicleVin.Substring(7, 10)) : agreement.Contract.VehicleVin;
					vh.vehicleYearTextView.Text = agreement.Contract.VehicleYear;
					vh.vehicleMakeTextView.Text = agreement.Contract.VehicleMake;
					vh.vehicleModelTextView.Text = agreement.Contract.VehicleModel;
					// N0 gives group separators and no decimals, so 45210 shows as 45,210 under an
					// English culture.
					vh.odometerTextView.Text = agreement.Contract.VehicleOdometer.ToString("N0");
					vh.expirationMilesTextView.Text = agreement.Contract.ExpirationOdometer;
					vh.contractDateTextView.Text = agreement.Contract.AgreementDate;
					vh.inserviceDateTextView.Text = agreement.Contract.InServiceDate;
					vh.expirationDateTextView.Text = agreement.Contract.ExpirationDate;

					// The plan type is left blank when it contains N/A or when ProductID equals 1.
					if (agreement.Contract.PlanType.Contains("N/A") || agreement.Contract.ProductID == 1)
					{
						vh.planTypeTextView.Text = string.Empty;
					}
					else
					{
						vh.planTypeTextView.Text = agreement.Contract.PlanType;
					}
				}
				else if (holder.GetType() == typeof(PPM_HistoryListViewHolder))
				{
					var vh = holder as PPM_HistoryListViewHolder;
					// Tabs are cleared first so that rebinding a recycled holder does not stack
					// duplicate tabs. AVAILABLE is added first, which makes it position 0, the
					// position PPMServicesAdapter treats as the available-services tab.
					vh.tabLayout.RemoveAllTabs();
					vh.tabLayout.AddTab(vh.tabLayout.NewTab().SetText("AVAILABLE"));
					vh.tabLayout.AddTab(vh.tabLayout.NewTab().SetText("REDEMPTIONS"));

					RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(activity);
					vh.recyclerView.SetLayoutManager(layoutManager);
					// A fresh nested adapter is built on each bind from the agreement's two lists
					// and the tab layout, whose selected tab it reads to choose what to show.
					PPMServicesAdapter adapter = new PPMServicesAdapter(activity, agreement.PPMServices, agreement.PPMRedemptions, vh.tabLayout);
					vh.recyclerView.SetAdapter(adapter);

					vh.tabLayout.AddOnTabSelectedListener(new PPMHistoryTabLayoutListener(adapter, agreement));
					vh.recyclerView.Focusable = false;
				}
				else if (holder.GetType() == typeof(Customer_ManufacturerWrapDelayedStartViewHolder))
				{
					var vh = holder as Customer_ManufacturerWrapDelayedStartViewHolder;
					// Rows of this type exist only when MFGTerm or MFGMiles is positive, so one
					// branch below always adds a sentence. MFGTerm is divided by 12 with integer
					// division: MFGTerm 36 and MFGMiles 36000 give 3 years or 36,000 miles,
					// whichever comes first, while MFGTerm 30 alone gives 2 years.
					StringBuilder stringBuilder = new StringBuilder("*Program benefits begin ");
					if (agreement.Contract.MFGTerm > 0 && agreement.Contract.MFGMiles > 0)
					{
						stringBuilder.Append(string.Format("{0} years from the agreement purchase date or when the vehicle's odometer reaches {1} miles, whichever comes first.", agreement.Contract.MFGTerm / 12, agreement.Contract.MFGMiles.ToString("N0")));
					}
					else if (agreement.Contract.MFGTerm > 0)
					{
						stringBuilder.Append(string.Format("{0} years from the agreement purchase date.", agreement.Contract.MFGTerm / 12));
					}
					else if (agreement.Contract.MFGMiles > 0)
					{
						stringBuilder.Append(string.Format("when the vehicle's odometer reaches {0} miles.", agreement.Contract.MFGMiles.ToString("N0")));
					}
					vh.disclaimerTextView.Text = stringBuilder.ToString();
				}
				else if (holder.GetType() == typeof(General_LoadingViewHolder))
				{
					var vh = holder as General_LoadingViewHolder;
					vh.progressBar.Indeterminate = true;
				}
			}

			/// <summary>
			/// While loading, every position maps to VIEW_LOADING. Otherwise position 0 is the
			/// summary; with a delayed start, position 1 is the disclaimer and position 2 the
			/// history, and without one, position 1 is the history.
			/// </summary>
			public override int GetItemViewType(int position)
			{
				bool isReloadingData = _fragment._isReloadingData;
				Agreement agreement = _fragment._agreement;

				int viewType = VIEW_AGREEMENT_SUMMARY;

				if (isReloadingData)
				{
					viewType = VIEW_LOADING;
				}
				else
				{
					if (IsManufacturerWrapDelayedStart(agreement.Contract.MFGTerm, agreement.Contract.MFGMiles))
					{
						if (position == 0)
						{
							viewType = VIEW_AGREEMENT_SUMMARY;
						}
						else if (position == 1)
						{
							viewType = VIEW_MANUFACTURER_WRAP_DELAYED_START_DISCLAIMER;
						}
						else
						{
							viewType = VIEW_PPM_HISTORY;
						}
					}
					else
					{
						if (position == 0)
						{
							viewType = VIEW_AGREEMENT_SUMMARY;
						}
						else
						{
							viewType = VIEW_PPM_HISTORY;
						}
					}
				}

				return viewType;
			}

			/// <summary>
			/// Gives 1 while loading, 3 when the disclaimer row is present and 2 otherwise,
			/// matching the positions in GetItemViewType.
			/// </summary>
			public override int ItemCount
			{
				get
				{
					bool isReloadingData = _fragment._isReloadingData;
					Agreement agreement = _fragment._agreement;

					int itemCount = 0;

					if (isReloadingData)
					{
						itemCount = 1;
					}
					else
					{
						if (IsManufacturerWrapDelayedStart(agreement.Contract.MFGTerm, agreement.Contract.MFGMiles))
						{
							itemCount = 3;
						}
						else
						{
							itemCount = 2;
						}
					}
					return itemCount;
				}
			}

			/// <summary>
			/// Either a positive term or a positive mileage counts; when both are zero or negative
			/// there is no disclaimer row.
			/// </summary>
			private bool IsManufacturerWrapDelayedStart(int mfgTerm, int mfgMiles)
			{
				return mfgTerm > 0 || mfgMiles > 0;
			}
		}

		/// <summary>
		/// Nested list inside the history card. The selected tab is read on every call: tab 0 means
		/// available services and any other tab means redemptions. Each non-empty list gets one
		/// footer row after its items, and an empty list gets a single no-results row.
		/// </summary>
		public class PPMServicesAdapter : RecyclerView.Adapter
		{
			private const int VIEW_SERVICE = 0;
			private const int VIEW_SERVICE_FOOTER = 1;
			private const int VIEW_REDEMPTION = 2;
			private const int VIEW_REDEMPTION_FOOTER = 3;
			private const int VIEW_NO_RESULTS = 4;

			Context _context;
			private List<PPMService> _availableServices;
			private List<PPMRedemption> _redeemedServices;
			private TabLayout _tabLayout;

			public PPMServicesAdapter(Context context, List<PPMService> availableServices, List<PPMRedemption> redeemedServices, TabLayout tabLayout)
			{
				_context = context;
				_availableServices = availableServices;
				_redeemedServices = redeemedServices;
				_tabLayout = tabLayout;
			}

			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				RecyclerView.ViewHolder holder;
				if (viewType == VIEW_SERVICE)
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PPM_ServiceItemLayout, parent, false);
					holder = new PPM_ServiceViewHolder(view);
				}
				else if (viewType == VIEW_SERVICE_FOOTER)
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PPM_ServiceFooterItemLayout, parent, false);
					holder = new PPM_ServiceFooterViewHolder(view);
				}
				else if (viewType == VIEW_REDEMPTION)
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PPM_RedemptionItemLayout, parent, false);
					holder = new PPM_RedemptionViewHolder(view);
				}
				else if (viewType == VIEW_REDEMPTION_FOOTER)
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PPM_RedemptionFooterItemLayout, parent, false);
					holder = new PPM_RedemptionFooterViewHolder(view);
				}
				else
				{
					View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResultsFoundItemCardLayout, parent, false);
					holder = new General_NoResultsViewHolder(view);
				}
				return holder;
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				if (holder.GetType() == typeof(PPM_ServiceViewHolder))
				{
					var vh = holder as PPM_ServiceViewHolder;
					PPMService availableService = _availableServices[position];

					vh.expirationDateTextView.Text = string.Format("Expr: {0}", availableService.ExpirationDate.ToShortDateString());
					vh.planServicesTextView.Text = string.Format("Plan Services: {0}", availableService.RedemptionsAllowed);
					vh.quantityRedeemedTextView.Text = string.Format("Quantity Redeemed: {0}", availableService.QuantityRedeemed);
					vh.servicesAvailableTextView.Text = string.Format("Services Available: {0}", availableService.RedemptionsRemaining);
					vh.totalValueTextView.Text = string.Empty;

					if (availableService.IsDealerProgram)
					{
						string dealerServiceString = availableService.DealerServiceName;
						string complimentaryString = " (Complimentary)";
						// For dealer-program services the name is followed by " (Complimentary)",
						// and both spans cover only that 16-character suffix, so a 10-character
						// name gives the range 10 to 26.
						SpannableStringBuilder spannableStringBuilder = new SpannableStringBuilder();
						spannableStringBuilder.Append(dealerServiceString);
						spannableStringBuilder.Append(complimentaryString);
						spannableStringBuilder.SetSpan(new StyleSpan(TypefaceStyle.Bold), dealerServiceString.Length, complimentaryString.Length + dealerServiceString.Length, SpanTypes.ExclusiveExclusive);
						spannableStringBuilder.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(_context, Resource.Color.appComplimentaryColorDarkText))), dealerServiceString.Length, complimentaryString.Length + dealerServiceString.Length, SpanTypes.ExclusiveExclusive);
						vh.serviceDescriptionTextView.TextFormatted = spannableStringBuilder;
					}
					else
					{
						vh.serviceDescriptionTextView.Text = availableService.DealerServiceName;
					}
				}
				else if (holder.GetType() == typeof(PPM_ServiceFooterViewHolder))
				{
					var vh = holder as PPM_ServiceFooterViewHolder;
					List<PPMService> availableServices = _availableServices;
					// Footer figures are totals over every available service; for example,
					// RedemptionsAllowed values of 2 and 4 give Plan Services: 6.
					vh.planServicesTextView.Text = string.Format("Plan Services: {0}", availableServices.Sum(x => x.RedemptionsAllowed));
					vh.quantityRedeemedTextView.Text = string.Format("Quantity Redeemed: {0}", availableServices.Sum(x => x.QuantityRedeemed));
					vh.servicesTotalTextView.Text = "Services SubTotal";
					vh.servicesAvailableTextView.Text = string.Format("Services Available: {0}", availableServices.Sum(x => x.RedemptionsRemaining));
					vh.totalValueTextView.Text = string.Empty;
				}
				else if (holder.GetType() == typeof(PPM_RedemptionViewHolder))
				{
					var vh = holder as PPM_RedemptionViewHolder;
					PPMRedemption redeemedService = _redeemedServices[position];

					vh.claimDateTextView.Text = string.Format("Claim Date: {0}", redeemedService.ClaimDate.ToShortDateString());
					vh.dateUsedTextView.Text = string.Format("Date Used: {0}", redeemedService.DateRedeemed.ToShortDateString());
					vh.mileageTextView.Text = string.Format("{0} mi.", redeemedService.Mileage.ToString("N0"));
					vh.roNumberTextView.Text = string.Format("RO #: {0}", redeemedService.RONumber);
					vh.totalValueTextView.Text = string.Empty;
					vh.upsoldValueTextView.Text = string.Empty;

					if (redeemedService.IsDealerProgram)
					{
						// Same complimentary suffix styling as for available services.
						string dealerServiceString = redeemedService.DealerServiceName;
						string complimentaryString = " (Complimentary)";
						SpannableStringBuilder spannableStringBuilder = new SpannableStringBuilder();
						spannableStringBuilder.Append(dealerServiceString);
						spannableStringBuilder.Append(complimentaryString);
						spannableStringBuilder.SetSpan(new StyleSpan(TypefaceStyle.Bold), dealerServiceString.Length, complimentaryString.Length + dealerServiceString.Length, SpanTypes.ExclusiveExclusive);
						spannableStringBuilder.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(_context, Resource.Color.appComplimentaryColorDarkText))), dealerServiceString.Length, complimentaryString.Length + dealerServiceString.Length, SpanTypes.ExclusiveExclusive);
						vh.serviceDescriptionTextView.TextFormatted = spannableStringBuilder;
					}
					else
					{
						vh.serviceDescriptionTextView.Text = redeemedService.DealerServiceName;
					}
				}
				else if (holder.GetType() == typeof(PPM_RedemptionFooterViewHolder))
				{
					var vh = holder as PPM_RedemptionFooterViewHolder;
					List<PPMRedemption> redeemedServices = _redeemedServices;
					vh.redemptionsTotalTextView.Text = "Redemptions SubTotal";
					vh.totalRedemptionsTextView.Text = string.Format("Total: {0}", redeemedServices.Count());
					vh.totalValueTextView.Text = string.Empty;
					vh.totalUpsoldTextView.Text = string.Empty;
					// Shows the latest DateRedeemed; First has an element to return because this
					// footer exists only when the redemption list is non-empty.
					vh.lastRedeemedTextView.Text = string.Format("Last Redeemed: {0}", redeemedServices.OrderByDescending(x => x.DateRedeemed).First().DateRedeemed.ToShortDateString());
				}
				else if (holder.GetType() == typeof(General_NoResultsViewHolder))
				{
					var vh = holder as General_NoResultsViewHolder;
					// The message follows the tab that is selected at bind time.
					if (_tabLayout.SelectedTabPosition == 0)
					{
						vh.noResultsTextView.Text = "No Available Services";
					}
					else
					{
						vh.noResultsTextView.Text = "No Redeemed Services";
					}
				}
			}

			/// <summary>
			/// With three available services on tab 0, positions 0 to 2 are services and position
			/// 3, being greater than Count - 1, is the footer.
			/// </summary>
			public override int GetItemViewType(int position)
			{
				if (_tabLayout.SelectedTabPosition == 0)
				{
					if (_availableServices.Count > 0)
					{
						if (position > _availableServices.Count - 1)
						{ // FOOTER VIEW
							return VIEW_SERVICE_FOOTER;
						}
						return VIEW_SERVICE;
					}
					else
					{
						return VIEW_NO_RESULTS;
					}
				}
				else
				{
					if (_redeemedServices.Count > 0)
					{
						if (position > _redeemedServices.Count - 1)
						{//FOOTER
							return VIEW_REDEMPTION_FOOTER;
						}
						return VIEW_REDEMPTION;
					}
					else
					{
						return VIEW_NO_RESULTS;
					}
				}
			}

			/// <summary>
			/// The count is the list's item count plus one for the footer, or 1 for the no-results
			/// row when the selected tab's list is empty.
			/// </summary>
			public override int ItemCount
			{
				get
				{
					if (_tabLayout.SelectedTabPosition == 0)
					{
						if (_availableServices.Count > 0)
						{
							return _availableServices.Count + 1;
						}
						else
						{
							return 1;
						}
					}
					else
					{
						if (_redeemedServices.Count > 0)
						{
							return _redeemedServices.Count + 1;
						}
						else
						{
							return 1;
						}
					}
				}
			}
		}
	}
}
