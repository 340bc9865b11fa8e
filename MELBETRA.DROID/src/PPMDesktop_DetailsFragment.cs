/*
 * Shows one agreement's details in a fragment: a summary row with customer, contract, vehicle and
 * dates, and a history row whose tabs switch a nested list between available services and
 * redemptions. The fragment holds the agreement and a reloading flag. RefreshData fetches a fresh
 * copy through eBusinessManager, and while the flag is set the outer adapter shows a single
 * loading row. LoadAgreement then swaps in the result and rebinds. The outer adapter reads the
 * fragment's private fields directly, while the nested adapter gets the service and redemption
 * lists plus the tab layout whose selected tab picks the list. Tapping the phone number opens a
 * call dialog, which may request the call permission and place the call in
 * OnRequestPermissionsResult.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Support.V7.Widget;
using MELBETRA.PortableLibrary;
using Android.Support.V7.App;
using static Android.Support.V7.App.AlertDialog;
using Android.Content;
using Android.Net;
using Android.Support.V4.Content;
using System.Collections.Generic;
using Android.Support.Design.Widget;
using System.Linq;
using System.Threading.Tasks;
using Java.Text;
using Java.Lang;
using Android.Text.Style;
using Android.Text;
using Android.Graphics;
using static Android.Support.Design.Widget.TabLayout;
using Android.Support.V4.App;
using System;
using Android.Support.V4.View;
using System.IO;
using System.Xml.Serialization;

namespace MELBETRA.DROID
{
    public class PPMDesktop_DetailsFragment : Android.App.Fragment
    {
        /// <summary>
        /// The agreement being shown. RefreshData and LoadAgreement replace it, UpdateAgreement
        /// sets it, and every bind of the outer adapter reads it, so rows always show whatever
        /// object this field holds at bind time.
        /// </summary>
        Agreement _agreement;

        RecyclerView _recyclerView;
        RecyclerView.LayoutManager _layoutManager;
        PPMDetailsListAdapter _adapter;

        /// <summary>
        /// True from the start of a load until its continuation runs. The outer adapter's ItemCount
        /// and GetItemViewType read it, so while it is set the list has exactly one loading row.
        /// </summary>
        bool _isReloadingData;

        /// <summary>
        /// The request code passed to RequestPermissions for the call permission;
        /// OnRequestPermissionsResult matches it to know the result belongs to the call dialog.
        /// </summary>
        const int PERMISSION_CALL_PHONE_REQUEST_CODE = 1;
        /// <summary>
        /// The bundle key under which OnSaveInstanceState stores the agreement as XML and OnCreate
        /// reads it back.
        /// </summary>
        const string AGREEMENT_XML_KEY = "AGREEMENT_XML";

        /// <summary>
        /// Puts the agreement straight into the field rather than an arguments bundle. A recreated
        /// instance therefore depends on the XML that OnSaveInstanceState writes, so Agreement must
        /// be serializable by XmlSerializer.
        /// </summary>
        public static PPMDesktop_DetailsFragment NewInstance(Agreement agreement)
        {
            return new PPMDesktop_DetailsFragment
            {
                _agreement = agreement
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A fragment recreated by the system comes back through the default constructor, so
            // the agreement is read back from the state saved below.
            if (savedInstanceState != null)
                _agreement = (Agreement)new XmlSerializer(typeof(Agreement)).Deserialize(new StringReader(savedInstanceState.GetString(AGREEMENT_XML_KEY)));
        }

        /// <summary>
        /// Serializes the current agreement to an XML string and stores it under AGREEMENT_XML_KEY.
        /// OnCreate reverses this when the system rebuilds the fragment.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            using (StringWriter stringWriter = new StringWriter())
            {
                new XmlSerializer(typeof(Agreement)).Serialize(stringWriter, _agreement);
                outState.PutString(AGREEMENT_XML_KEY, stringWriter.ToString());
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.record_details, container, false);
        }

        /// <summary>
        /// The adapter must exist before RefreshData runs, because the load's continuation calls
        /// NotifyDataSetChanged on it.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SetRecyclerView(view);

            RefreshData();
        }

        /// <summary>
        /// Receives the result of the request made from the dialog's CALL button. If the request
        /// was interrupted, grantResults is empty, and the length check then skips the call.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case PERMISSION_CALL_PHONE_REQUEST_CODE:
                    {
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            // Dials the primary phone of the agreement held now, not the digits
                            // shown in the dialog's text. Those differ when a 10-digit number was
                            // shown in its "(123)-456-7890" form.
                            Intent callIntent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + _agreement.Customer.PrimaryPhone));
                            StartActivity(callIntent);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the vertical list once per view. The adapter keeps a reference to this fragment
        /// and reads its state on every bind.
        /// </summary>
        void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.record_details_recyclerview);
            _layoutManager = new LinearLayoutManager(Activity);
            _adapter = new PPMDetailsListAdapter(this);

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
        }

        /// <summary>
        /// Must run on the UI thread. TaskScheduler.FromCurrentSynchronizationContext needs a
        /// current synchronization context and throws when there is none.
        /// </summary>
        void RefreshData()
        {
            // This guard keeps overlapping requests from starting. A call made while a load is in
            // progress is not queued: that load starts again for an agreement chosen meanwhile.
            if (!_isReloadingData)
            {
                _isReloadingData = true;
                // A snapshot of the agreement being loaded. The continuation compares it with the
                // field to tell whether UpdateAgreement chose another agreement while the request
                // was running.
                Agreement agreement = _agreement;

                // The continuation runs on the UI thread's synchronization context, so
                // LoadAgreement can touch the adapter. A failed load shows what the agreement
                // already holds.
                eBusinessManager.GetAgreement(agreement)
                                    .ContinueWith(t =>
                                    {
                                        // The flag is cleared before the Activity check, so a
                                        // later call can start a new load even when this one ends
                                        // after the fragment has been detached.
                                        _isReloadingData = false;
                                        // A null Activity means the fragment is no longer
                                        // attached. The result is then dropped and the views are
                                        // left alone.
                                        if (Activity == null)
                                            return;
                                        if (agreement != _agreement)
                                        {
                                            // Starts a load for the agreement chosen meanwhile.
                                            // This run's result belongs to the old agreement and
                                            // is discarded.
                                            RefreshData();
                                        }
                                        else if (t.Exception == null)
                                        {
                                            LoadAgreement(t.Result);
                                        }
                                        else
                                        {
                                            // The flag is already false here, so this rebind turns
                                            // the loading row back into the summary and history
                                            // rows.
                                            _adapter.NotifyDataSetChanged();
                                            // t.Exception is an AggregateException; its first
                                            // inner exception is what gets passed on to the
                                            // handler.
                                            ExceptionHandler.HandleException(Activity, t.Exception.InnerException);
                                        }
                                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Sets the field first, so RefreshData snapshots the new agreement. If a load is already
        /// running, its continuation sees the mismatch and restarts. Before the view exists the
        /// adapter is null, and only the load starts.
        /// </summary>
        public void UpdateAgreement(Agreement agreement)
        {
            _agreement = agreement;

            RefreshData();

            if (_adapter != null)
                _adapter.NotifyDataSetChanged();
        }

        void LoadAgreement(Agreement agreement)
        {
            _isReloadingData = false;

            // Replaces the field with the object returned by the service. A later RefreshData
            // snapshots this new object.
            _agreement = agreement;

            // The single loading row becomes the summary and history rows. Clearing the flag first
            // makes ItemCount and the rebound rows take the loaded state.
            _adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// The outer list: one loading row while the fragment reloads, otherwise row 0 for the
        /// summary and row 1 for the history. All its data comes from the fragment's fields at bind
        /// time.
        /// </summary>
        public class PPMDetailsListAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// View type codes that RecyclerView uses to choose and recycle holders; they must stay
            /// distinct.
            /// </summary>
            const int VIEW_AGREEMENT_SUMMARY = 0;
            const int VIEW_PPM_HISTORY = 1;
            const int VIEW_LOADING = 2;

            PPMDesktop_DetailsFragment _fragment;
            /// <summary>
            /// Holders whose phone view already has a click handler. RecyclerView reuses holders,
            /// so without this every rebind would add one more handler and a single tap would open
            /// several dialogs.
            /// </summary>
            readonly HashSet<RecyclerView.ViewHolder> _phoneClickHooked = new HashSet<RecyclerView.ViewHolder>();

            public PPMDetailsListAdapter(PPMDesktop_DetailsFragment fragment)
            {
                _fragment = fragment;
            }

            /// <summary>
            /// The loading row takes the parent's full height, so the progress indicator fills the
            /// list while data loads.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder;

                if (viewType == VIEW_LOADING)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.record_list_loading, parent, false);
                    view.LayoutParameters.Height = parent.Height;
                    view.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.offwhite)));

                    viewHolder = new General_LoadingViewHolder(view);
                }
                else if (viewType == VIEW_AGREEMENT_SUMMARY)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ppmdesktop_agreementsummary, parent, false);
                    viewHolder = new General_AgreementSummaryViewHolder(view);
                }
                else
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ppmdesktop_history, parent, false);
                    viewHolder = new PPM_HistoryListViewHolder(view);
                }

                return viewHolder;
            }

            /// <summary>
            /// Dispatches on the holder's exact runtime type, which OnCreateViewHolder chose from
            /// GetItemViewType. A subclass of a holder type would match no branch.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var context = _fragment.Activity;
                var agreement = _fragment._agreement;

                if (holder.GetType() == typeof(General_AgreementSummaryViewHolder))
                {
                    var viewHolder = holder as General_AgreementSummaryViewHolder;

                    viewHolder.customerNameTextView.Text = agreement.Customer.FullName.Trim();
                    viewHolder.dealershipTextView.Text = agreement.Contract.DealerName;
                    viewHolder.contractStatusTextView.Text = agreement.Contract.ContractStatus.ToUpper();

                    viewHolder.agreementNumberTextView.Text = agreement.Contract.AgreementNumber;
                    viewHolder.planTermTextView.Text = agreement.Contract.PlanTerm;
                    viewHolder.planMileageTextView.Text = agreement.Contract.PlanMileage;
                    viewHolder.planNameTextView.Text = agreement.Contract.ProductName;
                    viewHolder.deductibleTextView.Text = agreement.Contract.Deductible;
                    viewHolder.formNumberTextView.Text = agreement.Contract.FormNumber;

                    viewHolder.vinTextView.Text = agreement.Contract.VehicleVin;
                    viewHolder.vehicleYearTextView.Text = agreement.Contract.VehicleYear;
                    viewHolder.vehicleMakeTextView.Text = agreement.Contract.VehicleMake;
                    viewHolder.vehicleModelTextView.Text = agreement.Contract.VehicleModel;
                    // "N0" adds group separators and no decimals: 45231 becomes "45,231" under an
                    // en-US culture.
                    viewHolder.odometerTextView.Text = agreement.Contract.VehicleOdometer.ToString("N0");
                    viewHolder.expirationMilesTextView.Text = agreement.Contract.ExpirationOdometer;

                    viewHolder.contractDateTextView.Text = agreement.Contract.AgreementDate;
                    viewHolder.inserviceDateTextView.Text = agreement.Contract.InServiceDate;
                    viewHolder.expirationDateTextView.Text = agreement.Contract.ExpirationDate;

                    // Only a 10-digit value is split as 3-3-4: "1234567890" becomes
                    // "(123)-456-7890". Any other length is shown as stored.
                    if (agreement.Customer.PrimaryPhone.Length == 10)
                    {
                        viewHolder.phoneNumberTextView.Text = string.Format("({0})-{1}-{2}",
                                                                            agreement.Customer.PrimaryPhone.Substring(0, 3),
                                                                            agreement.Customer.PrimaryPhone.Substring(3, 3),
                                                                            agreement.Customer.PrimaryPhone.Substring(6, 4));
                    }
                    else
                    {
                        viewHolder.phoneNumberTextView.Text = agreement.Customer.PrimaryPhone;
                    }

                    // The click is hooked once per holder, so a rebound row opens one dialog, and
                    // CALL reads the agreement shown at tap time.
                    if (!_phoneClickHooked.Add(viewHolder))
                        return;
                    viewHolder.phoneNumberTextView.Click += (d, e) =>
                    {
                        // context was captured on the bind that hooked the handler and is reused
                        // for every later tap on this holder.
                        var makeCallDialog = new Builder(context);

                        makeCallDialog.SetTitle("Contact Customer");
                        makeCallDialog.SetMessage($"Call {viewHolder.phoneNumberTextView.Text}?");
                        makeCallDialog.SetNegativeButton("CANCEL", (sender, q) => { });
                        makeCallDialog.SetPositiveButton("CALL", (sender, s) =>
                        {
                            // When the permission is already held, the call starts at once with
                            // the current agreement's primary phone.
                            if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.CallPhone) == Android.Content.PM.Permission.Granted)
                            {
                                Intent callIntent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + _fragment._agreement.Customer.PrimaryPhone));
                                context.StartActivity(callIntent);
                            }
                            else
                            {
                                // Runtime permission requests exist from API 23 (M). Below that,
                                // no request is made and the tap does nothing further.
                                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                                {
                                    // Requesting through the fragment routes the answer to this
                                    // fragment's OnRequestPermissionsResult with the same request
                                    // code.
                                    _fragment.RequestPermissions(new string[] { Android.Manifest.Permission.CallPhone }, PERMISSION_CALL_PHONE_REQUEST_CODE);
                                }
                            }
                        });

                        makeCallDialog.Show();
                    };
                }
                else if (holder.GetType() == typeof(PPM_HistoryListViewHolder))
                {
                    var viewHolder = holder as PPM_HistoryListViewHolder;

                    // Rebuilding the tabs on each bind resets the selection. The first tab added
                    // becomes selected, so the nested list starts on AVAILABLE.
                    viewHolder.tabLayout.RemoveAllTabs();
                    viewHolder.tabLayout.AddTab(viewHolder.tabLayout.NewTab().SetText("AVAILABLE"));
                    viewHolder.tabLayout.AddTab(viewHolder.tabLayout.NewTab().SetText("REDEMPTIONS"));

                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(context);
                    viewHolder.recyclerView.SetLayoutManager(layoutManager);

                    // The nested adapter gets the agreement's lists and the tab layout itself,
                    // because its row count and row types depend on which tab is selected when
                    // they are read.
                    PPMServicesAdapter servicesAdapter = new PPMServicesAdapter(context, agreement.PPMServices, agreement.PPMRedemptions, viewHolder.tabLayout);
                    viewHolder.recyclerView.SetAdapter(servicesAdapter);

                    // The listener receives the new services adapter and the agreement, so it
                    // works on the list built in this bind.
                    viewHolder.tabLayout.AddOnTabSelectedListener(new PPMHistoryTabLayoutListener(servicesAdapter, agreement));

                    viewHolder.recyclerView.Focusable = false;
                }
                else if (holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    var viewHolder = holder as General_LoadingViewHolder;

                    // An indeterminate bar animates with no progress value, because the load
                    // reports none.
                    viewHolder.progressBar.Indeterminate = true;
                }
            }

            public override int GetItemViewType(int position)
            {
                if (_fragment._isReloadingData)
                {
                    return VIEW_LOADING;
                }
                else
                {
                    if (position == 0)
                    {
                        return VIEW_AGREEMENT_SUMMARY;
                    }
                    else
                    {
                        return VIEW_PPM_HISTORY;
                    }
                }
            }

            public override int ItemCount
            {
                // One loading row while reloading, otherwise the summary and history rows. Any
                // change to the flag must be followed by NotifyDataSetChanged for the list to
                // follow.
                get { return _fragment._isReloadingData ? 1 : 2; }
            }
        }

        /// <summary>
        /// The nested list for the history row. Tab 0 shows the available services followed by a
        /// subtotal footer, and any other tab shows the redemptions followed by a footer. An empty
        /// list shows a single no-results row instead.
        /// </summary>
        public class PPMServicesAdapter : RecyclerView.Adapter
        {
            const int VIEW_SERVICE = 0;
            const int VIEW_SERVICE_FOOTER = 1;
            const int VIEW_REDEMPTION = 2;
            const int VIEW_REDEMPTION_FOOTER = 3;
            const int VIEW_NO_RESULTS = 4;

            Context _context;
            List<PPMService> _availableServices;
            List<PPMRedemption> _redeemedServices;

            /// <summary>
            /// Read on every count and type query, so switching tabs changes what the adapter
            /// reports. RecyclerView only notices after it has been notified of the change.
            /// </summary>
            TabLayout _tabLayout;

            public PPMServicesAdapter(Context context, List<PPMService> availableServices, List<PPMRedemption> redeemedServices, TabLayout tabLayout)
            {
                _context = context;
                _availableServices = availableServices;
                _redeemedServices = redeemedServices;
                _tabLayout = tabLayout;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder;

                if (viewType == VIEW_SERVICE)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ppmdesktop_service, parent, false);
                    viewHolder = new PPM_ServiceViewHolder(view);
                }
                else if (viewType == VIEW_SERVICE_FOOTER)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ppmdesktop_service_footer, parent, false);
                    viewHolder = new PPM_ServiceFooterViewHolder(view);
                }
                else if (viewType == VIEW_REDEMPTION)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ppmdesktop_redemption, parent, false);
                    viewHolder = new PPM_RedemptionViewHolder(view);
                }
                else if (viewType == VIEW_REDEMPTION_FOOTER)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ppmdesktop_redemption_footer, parent, false);
                    viewHolder = new PPM_RedemptionFooterViewHolder(view);
                }
                else
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.noresults_record, parent, false);
                    viewHolder = new General_NoResultsViewHolder(view);
                }

                return viewHolder;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(PPM_ServiceViewHolder))
                {
                    var viewHolder = holder as PPM_ServiceViewHolder;

                    // position indexes the list directly. This holds because service rows occupy
                    // positions 0 to Count-1 and the footer comes after them.
                    var service = _availableServices[position];

                    viewHolder.expirationDateTextView.Text = $"Expr: {service.ExpirationDate.ToShortDateString()}";
                    viewHolder.planServicesTextView.Text = $"Plan Services: {service.RedemptionsAllowed}";
                    viewHolder.quantityRedeemedTextView.Text = $"Quantity Redeemed: {service.QuantityRedeemed}";
                    viewHolder.servicesAvailableTextView.Text = $"Services Available: {service.RedemptionsRemaining}";
                    viewHolder.totalValueTextView.Text = $"Value: {service.TotalValueRemaining.ToString("C")}";

                    if (service.IsDealerProgram)
                    {
                        var text = service.DealerServiceName;
                        var extra = " (Complimentary)";

                        var spanned = new SpannableStringBuilder();
                        spanned.Append(text);
                        spanned.Append(extra);
                        // The span covers only the appended suffix. For a name of length 10 it
                        // runs from 10 to 26, so the name stays plain while " (Complimentary)" is
                        // bold and blue. Exclusive-exclusive keeps text inserted at its edges
                        // outside the span.
                        spanned.SetSpan(new StyleSpan(TypefaceStyle.Bold), text.Length, extra.Length + text.Length, SpanTypes.ExclusiveExclusive);
                        spanned.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(_context, Resource.Color.blue))), text.Length, extra.Length + text.Length, SpanTypes.ExclusiveExclusive);

                        viewHolder.serviceDescriptionTextView.TextFormatted = spanned;
                    }
                    else
                    {
                        viewHolder.serviceDescriptionTextView.Text = service.DealerServiceName;
                    }
                }
                else if (holder.GetType() == typeof(PPM_ServiceFooterViewHolder))
                {
                    var viewHolder = holder as PPM_ServiceFooterViewHolder;

                    var services = _availableServices;

                    // Totals over all available services. Two services valued 25.00 and 40.00 give
                    // "Value: $65.00" with an en-US currency format.
                    viewHolder.planServicesTextView.Text = $"Plan Services: {services.Sum(x => x.RedemptionsAllowed)}";
                    viewHolder.quantityRedeemedTextView.Text = $"Quantity Redeemed: {services.Sum(x => x.QuantityRedeemed)}";
                    viewHolder.servicesTotalTextView.Text = $"Services SubTotal";
                    viewHolder.servicesAvailableTextView.Text = $"Services Available: {services.Sum(x => x.RedemptionsRemaining)}";
                    viewHolder.totalValueTextView.Text = $"Value: {services.Sum(x => x.TotalValueRemaining).ToString("C")}";
                }
                else if (holder.GetType() == typeof(PPM_RedemptionViewHolder))
                {
                    var viewHolder = holder as PPM_RedemptionViewHolder;

                    // As with services, redemption rows take positions 0 to Count-1, so position
                    // is the list index.
                    var redeemedService = _redeemedServices[position];

                    viewHolder.claimDateTextView.Text = $"Claim Date: {redeemedService.ClaimDate.ToShortDateString()}";
                    viewHolder.dateUsedTextView.Text = $"Date Used: {redeemedService.DateRedeemed.ToShortDateString()}";
                    viewHolder.mileageTextView.Text = $"{redeemedService.Mileage.ToString("N0")} mi.";
                    viewHolder.roNumberTextView.Text = $"RO #: {redeemedService.RONumber}";
                    viewHolder.totalValueTextView.Text = $"Value: {redeemedService.Value.ToString("C")}";
                    viewHolder.upsoldValueTextView.Text = $"Upsold: {redeemedService.UpsellAmount.ToString("C")}";

                    if (redeemedService.IsDealerProgram)
                    {
                        var text = redeemedService.DealerServiceName;
                        var extra = " (Complimentary)";

                        var spanned = new SpannableStringBuilder();
                        spanned.Append(text);
                        spanned.Append(extra);
                        spanned.SetSpan(new StyleSpan(TypefaceStyle.Bold), text.Length, extra.Length + text.Length, SpanTypes.ExclusiveExclusive);
                        spanned.SetSpan(new ForegroundColorSpan(new Color(ContextCompat.GetColor(_context, Resource.Color.blue))), text.Length, extra.Length + text.Length, SpanTypes.ExclusiveExclusive);

                        viewHolder.serviceDescriptionTextView.TextFormatted = spanned;
                    }
                    else
                    {
                        viewHolder.serviceDescriptionTextView.Text = redeemedService.DealerServiceName;
                    }
                }
                else if (holder.GetType() == typeof(PPM_RedemptionFooterViewHolder))
                {
                    var viewHolder = holder as PPM_RedemptionFooterViewHolder;

                    var services = _redeemedServices;

                    viewHolder.redemptionsTotalTextView.Text = "Redemptions SubTotal";
                    viewHolder.totalRedemptionsTextView.Text = $"Total: {services.Count()}";
                    viewHolder.totalValueTextView.Text = $"Value: {services.Sum(x => x.Value).ToString("C")}";
                    viewHolder.totalUpsoldTextView.Text = $"Upsold: {services.Sum(x => x.UpsellAmount).ToString("C")}";
                    // The latest DateRedeemed across all redemptions. First cannot fail here,
                    // because the footer only appears when the list is non-empty.
                    viewHolder.lastRedeemedTextView.Text = $"Last Redeemed: {services.OrderByDescending(x => x.DateRedeemed).First().DateRedeemed.ToShortDateString()}";
                }
                else if (holder.GetType() == typeof(General_NoResultsViewHolder))
                {
                    var viewHolder = holder as General_NoResultsViewHolder;

                    // The message follows the selected tab, because both empty cases share one
                    // view type.
                    if (_tabLayout.SelectedTabPosition == 0)
                    {
                        viewHolder.noResultsTextView.Text = "No Available Services";
                    }
                    else
                    {
                        viewHolder.noResultsTextView.Text = "No Redeemed Services";
                    }
                }
            }

            /// <summary>
            /// For 3 available services on tab 0, positions 0 to 2 are service rows and position 3,
            /// past Count-1, is the footer. An empty list yields only VIEW_NO_RESULTS.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                if (_tabLayout.SelectedTabPosition == 0)
                {
                    if (_availableServices.Count > 0)
                    {
                        if (position > _availableServices.Count - 1)
                        {
                            return VIEW_SERVICE_FOOTER;
                        }
                        else
                        {
                            return VIEW_SERVICE;
                        }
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
                        {
                            return VIEW_REDEMPTION_FOOTER;
                        }
                        else
                        {
                            return VIEW_REDEMPTION;
                        }
                    }
                    else
                    {
                        return VIEW_NO_RESULTS;
                    }
                }
            }

            /// <summary>
            /// The list size plus one for the footer, or 1 for the no-results row. With 3 services
            /// on tab 0 this returns 4, matching the positions GetItemViewType expects.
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
