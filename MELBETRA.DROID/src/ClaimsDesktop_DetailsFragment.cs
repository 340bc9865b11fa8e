/*
 * Shows one agreement's details and claim history in a RecyclerView. It reloads the agreement from
 * eBusinessManager when the view is created, or when UpdateAgreement hands in another one. The
 * outer adapter reads the fragment's _agreement and _isReloadingData directly: while a reload runs
 * it shows a single loading row, and afterwards a summary row and a row holding a nested
 * ClaimHistoryListAdapter list. Tapping the phone number offers to call the customer; on API 23
 * and later it asks for the CALL_PHONE permission first, and OnRequestPermissionsResult places the
 * call once that is granted. Tapping a claim serializes it to XML and opens
 * ClaimsDesktop_ViewClaimActivity with it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{   
    public class ClaimsDesktop_DetailsFragment : global::Android.App.Fragment
    {        
        /// <summary>
        /// The agreement currently shown. NewInstance and UpdateAgreement set it, and LoadAgreement
        /// replaces it with the fetched copy. ClaimDetailsListAdapter reads it on every bind, and
        /// the call code reads it at tap time.
        /// </summary>
        MELBETRA.PortableLibrary.Agreement _agreement;
        RecyclerView _recyclerView;
        RecyclerView.LayoutManager _layoutManager;
        ClaimDetailsListAdapter _adapter;
        /// <summary>
        /// True from the start of RefreshData until its result is applied or fails. While it is
        /// true, the adapter reports one loading row instead of the summary and history rows.
        /// </summary>
        bool _isReloadingData;
        /// <summary>
        /// Ties the adapter's CALL_PHONE request to the branch in OnRequestPermissionsResult that
        /// places the call.
        /// </summary>
        private const int PERMISSION_CALL_PHONE_REQUEST_CODE = 1;

        /// <summary>
        /// Only stores the agreement in a field; the first RefreshData, run from OnViewCreated,
        /// loads a fresh copy of it.
        /// </summary>
        public static ClaimsDesktop_DetailsFragment NewInstance(MELBETRA.PortableLibrary.Agreement agreement)
        {
            return new ClaimsDesktop_DetailsFragment {_agreement = agreement};
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the framework adds the returned view to the container
            // itself.
            return inflater.Inflate(Resource.Layout.ClaimsDesktop_DetailsFragmentLayout, container, false);
        }

        public override void OnViewCreated(global::Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SetRecyclerView(view);
            // The adapter must exist before RefreshData runs, since the load's continuation
            // notifies _adapter.
            RefreshData();
        }

        public override void OnRequestPermissionsResult (int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            switch (requestCode)
            {
                case PERMISSION_CALL_PHONE_REQUEST_CODE:
                    // Only the first result is checked because only one permission is requested.
                    // The call uses the agreement shown now, so the user does not have to tap CALL
                    // again after granting.
                    if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                    {
                        Intent intent = new Intent(Intent.ActionCall);
                        intent.SetData(Android.Net.Uri.Parse("tel:" + this._agreement.Customer.PrimaryPhone));
                        this.StartActivity(intent);
                    }
                    else
                    {
                        //nothing to do here until user had granted permission
                    }
                    break;
            }
        }

        private void SetRecyclerView(View view)
        {
            // A vertical LinearLayoutManager is used, and the adapter gets the fragment so it can
            // read _agreement and _isReloadingData as it binds.
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.ClaimsDesktop_DetailsFragmentLayout_RecyclerView);
            _layoutManager = new LinearLayoutManager(this.Activity);            
            _adapter = new ClaimDetailsListAdapter(this);

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
        }

        void RefreshData()
        {
            // Ignores a refresh while one is already running, unless UpdateAgreement asks for
            // another agreement.
            if (!_isReloadingData)
            {
                _isReloadingData = true;
                // Snapshot of the agreement asked for; the continuation compares it with
                // _agreement to detect that UpdateAgreement ran in between.
                var requested = _agreement;

                // The continuation runs on the captured UI context because LoadAgreement touches
                // the adapter. A result for an agreement no longer shown is dropped; a failed load
                // ends with the agreement as it was passed in, and the error is shown.
                eBusinessManager.GetAgreement(_agreement).ContinueWith(task => {
                    // Reference comparison. If a newer UpdateAgreement replaced _agreement, this
                    // result is stale, and _isReloadingData is left as the newer reload set it.
                    if (requested != _agreement)
                    {
                        return;
                    }
                    // A faulted or canceled task has no usable Result, so only a completed one
                    // reaches LoadAgreement.
                    if (task.Exception == null && !task.IsCanceled)
                    {
                        LoadAgreement(task.Result);
                    }
                    else
                    {
                        _isReloadingData = false;
                        _adapter.NotifyDataSetChanged();
                        if (task.Exception != null)
                        {
                            // The task's AggregateException wraps the load failure, and its first
                            // inner exception is what gets reported.
                            ExceptionHandler.HandleException(Activity, task.Exception.InnerException);
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Shows another agreement: the list switches to the loading row right away, and
        /// LoadAgreement later replaces it with the fetched copy.
        /// </summary>
        public void UpdateAgreement(MELBETRA.PortableLibrary.Agreement agreement)
        {
            this._agreement = agreement;
            // A reload still running for the previous agreement is superseded: a new one starts,
            // and the pending result is dropped.
            this._isReloadingData = false;
            this.RefreshData();

            if(_adapter != null)
            {
                // RefreshData has just set _isReloadingData, so this redraw shows the single
                // loading row. The null check covers a call made before SetRecyclerView.
                _adapter.NotifyDataSetChanged();
            }
        }

        void LoadAgreement(MELBETRA.PortableLibrary.Agreement agreement)
        {
            _isReloadingData = false;
            // The fetched agreement replaces the requested one, so later binds, CALL and ShowClaim
            // all use the fetched copy.
            _agreement = agreement;
            // The single loading row becomes the summary and history rows, and _isReloadingData is
            // cleared first so they bind as summary and history rather than as loading rows.
            _adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// The outer list shows one loading row while the fragment reloads, and otherwise the
        /// summary at position 0 and the claim history at position 1. It keeps no data of its own
        /// and reads the fragment's fields on each bind.
        /// </summary>
        public class ClaimDetailsListAdapter : RecyclerView.Adapter
        {
            const int VIEW_AGREEMENT_SUMMARY = 0;
            const int VIEW_CLAIM_HISTORY = 1;
            const int VIEW_LOADING = 2;

            ClaimsDesktop_DetailsFragment _fragment;
            /// <summary>
            /// Holds the view holders that already carry the phone click handler. RecyclerView
            /// reuses holders, so without this set each rebind would add another handler.
            /// </summary>
            readonly HashSet<RecyclerView.ViewHolder> _phoneClickHooked = new HashSet<RecyclerView.ViewHolder>();

            public ClaimDetailsListAdapter(ClaimsDesktop_DetailsFragment fragment)
            {
                _fragment = fragment;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder = null;

                if (viewType == VIEW_LOADING)
                {
                    var layout = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_LoadingLayout, parent, false);
                    // The loading row takes the RecyclerView's current height, so it fills the
                    // list while it is the only item.
                    layout.LayoutParameters.Height = parent.Height;
                    layout.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.backgroundColor)));
                    viewHolder = new General_LoadingViewHolder(layout);
                }
                else if (viewType == VIEW_AGREEMENT_SUMMARY)
                {
                    var layout = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_AgreementSummaryLayout, parent, false);
                    viewHolder = new General_AgreementSummaryViewHolder(layout);
                }
                else
                {
                    // Any view type other than loading and summary gets the history layout, which
                    // holds the nested claim list.
                    var layout = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Claim_HistoryListLayout, parent, false);
                    viewHolder = new Claim_HistoryListViewHolder(layout);
                }

                return viewHolder;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {                
                Android.App.Activity context = _fragment.Activity;
                MELBETRA.PortableLibrary.Agreement agreement = _fragment._agreement;
                                                               
                // These are exact type checks, so a subclass of these holders would match no
                // branch and be left unbound.
                if(holder.GetType() == typeof(General_AgreementSummaryViewHolder))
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
                    // N0 uses the current culture's grouping with no decimals; for example, 45210
                    // shows as 45,210 under en-US.
                    viewHolder.odometerTextView.Text = agreement.Contract.VehicleOdometer.ToString("N0");
                    viewHolder.expirationMilesTextView.Text = agreement.Contract.ExpirationOdometer;
                    viewHolder.contractDateTextView.Text = agreement.Contract.AgreementDate;
                    viewHolder.inserviceDateTextView.Text = agreement.Contract.InServiceDate;
                    viewHolder.expirationDateTextView.Text = agreement.Contract.ExpirationDate;                    
                    // A ten-character number is shown grouped, so "0123456789" becomes
                    // "(012)-345-6789". Any other length is shown exactly as stored.
                    if (agreement.Customer.PrimaryPhone.Length == 10)
                    {
                        viewHolder.phoneNumberTextView.Text = string.Format("({0})-{1}-{2}", agreement.Customer.PrimaryPhone.Substring(0, 3), agreement.Customer.PrimaryPhone.Substring(3, 3), agreement.Customer.PrimaryPhone.Substring(6, 4));
                    }
                    else
                    {
                        viewHolder.phoneNumberTextView.Text = agreement.Customer.PrimaryPhone;
                    }
                    // The click is hooked once per holder, so a rebound row opens one dialog, and
                    // CALL reads the agreement shown at tap time.
                    if (!_phoneClickHooked.Add(viewHolder))
                        return;
                    // The handler keeps the Activity captured at the first bind. The dialog
                    // message uses the phone text shown at tap time.
                    viewHolder.phoneNumberTextView.Click += (d, e) =>
                    {
                        Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(context);
                        alert.SetTitle("Contact Customer");
                        alert.SetMessage(string.Format("Call {0}?", viewHolder.phoneNumberTextView.Text));
                        alert.SetNegativeButton("CANCEL", (sender, args) =>
                        {                            
                        });
                        alert.SetPositiveButton("CALL", (sender, args) =>
                        {
                            // If the permission is already granted, the call is placed straight
                            // away with the fragment's current agreement.
                            if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.CallPhone) == Permission.Granted)
                            {
                                Intent intent = new Intent(Intent.ActionCall);
                                intent.SetData(Android.Net.Uri.Parse("tel:" + _fragment._agreement.Customer.PrimaryPhone));
                                context.StartActivity(intent);
                            }
                            else
                            {
                                // Runtime requests exist only from API 23, so below that nothing
                                // happens here. The request goes through the fragment, so the
                                // answer arrives in its OnRequestPermissionsResult, which places
                                // the call.
                                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                                {
                                    this._fragment.RequestPermissions(new String[] { Android.Manifest.Permission.CallPhone }, PERMISSION_CALL_PHONE_REQUEST_CODE);                                    
                                }                                
                            }
                        });
                        alert.Show();
                    };
                }
                else if (holder.GetType() == typeof(Claim_HistoryListViewHolder))
                {
                    var viewHolder = holder as Claim_HistoryListViewHolder;

                    // Each bind builds a fresh layout manager and ClaimHistoryListAdapter over the
                    // agreement's current Claims list, so a reload shows the new claims. The inner
                    // adapter's clicks go to OnItemClick.
                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(context);
                    viewHolder.recyclerView.SetLayoutManager(layoutManager);

                    ClaimHistoryListAdapter adapter = new ClaimHistoryListAdapter(context, agreement.Claims);
                    adapter.ItemClick += OnItemClick;

                    viewHolder.recyclerView.SetAdapter(adapter);
                    viewHolder.recyclerView.Focusable = false;
                }
                else if(holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    var viewHolder = holder as General_LoadingViewHolder;
                    viewHolder.progressBar.Indeterminate = true;
                }             
            }

            public override int GetItemViewType(int position)
            {
                // Every position is a loading row while reloading, which matches an ItemCount of
                // 1.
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
                        return VIEW_CLAIM_HISTORY;
                    }
                }
            }

            /// <summary>
            /// After a load there are always two rows, however many claims exist; the claims
            /// themselves live inside the nested list in row 1.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    if (_fragment._isReloadingData)
                    {
                        return 1;
                    }
                    else
                    {
                        return 2;
                    }
                }
            }

            /// <summary>
            /// The position arrives already shifted past the inner header, so it indexes
            /// agreement.Claims directly.
            /// </summary>
            public void OnItemClick(object sender, int position)
            {
                ShowClaim(position);
            }

            /// <summary>
            /// Tapping the first claim row (inner position 1) gives ShowClaim(0), which serializes
            /// Claims[0]. The opened activity receives the XML string under the key CLAIM_XML.
            /// </summary>
            void ShowClaim(int position)
            {
                MELBETRA.PortableLibrary.Agreement agreement = _fragment._agreement;
                Activity context = _fragment.Activity;

                Intent returnIntent = new Intent();

                //Serialize the selected claim using XML to be passed to the claim activity
                XmlSerializer serializer = new XmlSerializer(typeof(PortableLibrary.Claim));
                String claimXML;
                using (StringWriter textWriter = new StringWriter())
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(textWriter))
                    {
                        serializer.Serialize(xmlWriter, agreement.Claims[position]);
                        claimXML = textWriter.ToString();
                    }
                }
                returnIntent.SetClass(context, typeof(ClaimsDesktop_ViewClaimActivity));
                returnIntent.PutExtra("CLAIM_XML", claimXML);
                context.StartActivity(returnIntent);
            }            
        }

        /// <summary>
        /// The nested claim list has a header at position 0, then one row per claim, or a single
        /// no-results row when the list is empty. For example, 3 claims give an ItemCount of 4, and
        /// position 2 binds _claimHistory[1].
        /// </summary>
        public class ClaimHistoryListAdapter : RecyclerView.Adapter
        {
            const int VIEW_CLAIM_HEADER = 0;
            const int VIEW_CLAIM = 1;
            const int VIEW_NO_RESULTS = 2;

            List<MELBETRA.PortableLibrary.Claim> _claimHistory;
            Context _context;

            /// <summary>
            /// This is a public delegate field, so it is null until someone subscribes, which
            /// OnClick checks before raising it.
            /// </summary>
            public EventHandler<int> ItemClick;

            public ClaimHistoryListAdapter(Context context, List<MELBETRA.PortableLibrary.Claim> claimHistory)
            {
                this._context = context;
                _claimHistory = claimHistory;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {

                RecyclerView.ViewHolder viewHolder = null;

                if (viewType == VIEW_CLAIM_HEADER)
                {
                    var layoutClaimHeader = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Claim_HistoryHeaderLayout, parent, false);
                    viewHolder = new Claim_HistoryHeaderViewHolder(layoutClaimHeader);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    var layoutNoResults = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResultsLayout, parent, false);
                    viewHolder = new General_NoResultsViewHolder(layoutNoResults);
                }
                else
                {
                    var layoutClaimHistory = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Claim_HistoryLayout, parent, false);
                    // Only claim rows are given OnClick as their callback.
                    viewHolder = new Claim_DetailViewHolder(layoutClaimHistory, OnClick);
                }

                return viewHolder;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // Nothing is set on the header or no-results rows; only claim rows receive data.
                if (holder.GetType() == typeof(Claim_HistoryHeaderViewHolder))
                {
                    var viewHolder = holder as Claim_HistoryHeaderViewHolder;
                }
                else if (holder.GetType() == typeof(Claim_DetailViewHolder))
                {
                    var viewHolder = holder as Claim_DetailViewHolder;
                    // Position 1 is the first claim, so one is subtracted for the header.
                    PortableLibrary.Claim claim = this._claimHistory[position - 1];

                    viewHolder.claimAmountTextView.Text = string.Format("Claim Amount: {0}", claim.ApprovedAmount);
                    viewHolder.claimNumberTextView.Text = claim.ApprovalCode;
                    viewHolder.claimStatusTextView.Text = claim.ClaimStatus.ToUpper();
                    viewHolder.lossDateTextView.Text = string.Format("Loss Date: {0}", claim.ClaimDate);
                    // The odometer is grouped and suffixed, so 45210 shows as "45,210 mi." under
                    // en-US.
                    viewHolder.odometerTextView.Text = string.Format("{0} mi.", claim.ClaimOdometer.ToString("N0"));
                    viewHolder.paidAmountTextView.Text = string.Format("Paid Amount: {0}", claim.ActualAmount);
                    viewHolder.paidDateTextView.Text = string.Format("Paid Date: {0}", claim.PaidDate);
                    viewHolder.repairFacilityTextView.Text = claim.RepairFacility;
                }
            }

            public override int GetItemViewType(int position)
            {
                // Position 0 is always the header; with no claims, the only other position (1) is
                // the no-results row.
                if (position == 0)
                {
                    return VIEW_CLAIM_HEADER;
                }
                else if (_claimHistory.Count > 0)
                {
                    return VIEW_CLAIM;
                }
                else
                {
                    return VIEW_NO_RESULTS;
                }
            }

            /// <summary>
            /// An empty history still yields two rows: the header plus the no-results row.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    //Include header as item position
                    if (_claimHistory.Count > 0)
                    {
                        return _claimHistory.Count + 1;
                    }
                    else
                    {
                        return 2;
                    }
                }
            }

            void OnClick(int position)
            {
                if (ItemClick != null)
                    ItemClick(this, position - 1);      //Subtract 1 for header row
            }
        }
    }
}
