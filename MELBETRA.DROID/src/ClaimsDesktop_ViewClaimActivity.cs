/*
 * Rebuilds a claim from the XML string passed in the intent and shows it in a two-row list: the
 * first row fills a claim layout, and the second hosts an inner list with one row per complaint.
 * The outer adapter reads the claim through the activity it was given, so OnCreate must set the
 * claim before it attaches the adapter. The inner adapter is given the complaint list directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Shows the claim passed in as XML under "CLAIM_XML": the claim row, then its complaints.
    /// </summary>
    [Activity(Label = "Claim Details")]
    public class ClaimsDesktop_ViewClaimActivity : AppCompatActivity
    {
        private Toolbar _toolBar;
        /// <summary>
        /// Set once in OnCreate from the intent; ClaimListAdapter reads it on every bind.
        /// </summary>
        private Claim _claim;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ClaimsDesktop_ViewClaimLayout);

            _toolBar = FindViewById<Toolbar>(Resource.Id.ToolBar);
            SetSupportActionBar(_toolBar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            XmlSerializer serializer = new XmlSerializer(typeof(Claim));
            // The extra must be XML that XmlSerializer can map onto Claim. A missing extra or
            // malformed XML makes this line throw, so the screen does not open.
            _claim = (Claim)serializer.Deserialize(new StringReader(Intent.GetStringExtra("CLAIM_XML")));

            RecyclerView recyclerView = FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            // The adapter gets the activity rather than the claim, so it has to be created after
            // _claim is set above.
            recyclerView.SetAdapter(new ClaimListAdapter(this));
        }

        /// <summary>
        /// Any menu item, including up, acts as back.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            OnBackPressed();
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Two rows: the claim at position 0 and the nested complaint list at position 1.
        /// </summary>
        public class ClaimListAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// These are the view types that GetItemViewType returns and OnCreateViewHolder
            /// branches on.
            /// </summary>
            const int VIEW_CLAIM = 0;
            const int VIEW_COMPLAINT_HISTORY = 1;

            ClaimsDesktop_ViewClaimActivity _activity;

            public ClaimListAdapter(ClaimsDesktop_ViewClaimActivity activity)
            {
                _activity = activity;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                if (viewType == VIEW_CLAIM)
                {
                    var layout = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Claim_HistoryLayout, parent, false);
                    // The claim row has no tap action, so its click listener is empty.
                    return new Claim_DetailViewHolder(layout, position => { });
                }
                else
                {
                    var layout = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Claim_ComplaintHistoryListLayout, parent, false);
                    return new Claim_ComplaintHistoryListViewHolder(layout);
                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                Claim claim = _activity._claim;

                // Exact type checks choose the binding; a holder of any other type is left
                // unbound.
                if (holder.GetType() == typeof(Claim_DetailViewHolder))
                {
                    var viewHolder = holder as Claim_DetailViewHolder;
                    viewHolder.claimAmountTextView.Text = string.Format("Claim Amount: {0}", claim.ApprovedAmount);
                    viewHolder.claimNumberTextView.Text = claim.ApprovalCode;
                    viewHolder.claimStatusTextView.Text = claim.ClaimStatus.ToUpper();
                    viewHolder.lossDateTextView.Text = string.Format("Loss Date: {0}", claim.ClaimDate);
                    // N0 adds group separators and drops decimals, so an odometer of 45210 shows
                    // as 45,210 mi. in a culture that groups digits with commas.
                    viewHolder.odometerTextView.Text = string.Format("{0} mi.", claim.ClaimOdometer.ToString("N0"));
                    viewHolder.paidAmountTextView.Text = string.Format("Paid Amount: {0}", claim.ActualAmount);
                    viewHolder.paidDateTextView.Text = string.Format("Paid Date: {0}", claim.PaidDate);
                    viewHolder.repairFacilityTextView.Text = claim.RepairFacility;
                }
                else if (holder.GetType() == typeof(Claim_ComplaintHistoryListViewHolder))
                {
                    var viewHolder = holder as Claim_ComplaintHistoryListViewHolder;
                    // A new layout manager and adapter are set on every bind, so a rebound row
                    // always lists the current claim's complaints.
                    viewHolder.recyclerView.SetLayoutManager(new LinearLayoutManager(_activity));
                    viewHolder.recyclerView.SetAdapter(new ComplaintListAdapter(claim.Complaints));
                    // Keeps the nested list from taking focus away from the outer list.
                    viewHolder.recyclerView.Focusable = false;
                }
            }

            public override int GetItemViewType(int position)
            {
                // Any position other than 0 maps to the complaint list; with ItemCount fixed at 2,
                // that can only be position 1.
                return position == 0 ? VIEW_CLAIM : VIEW_COMPLAINT_HISTORY;
            }

            public override int ItemCount
            {
                get { return 2; }
            }
        }

        /// <summary>
        /// One row per complaint, in list order. The adapter keeps a reference to the caller's
        /// list, not a copy.
        /// </summary>
        public class ComplaintListAdapter : RecyclerView.Adapter
        {
            List<Complaint> _complaints;

            public ComplaintListAdapter(List<Complaint> complaints)
            {
                _complaints = complaints;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var layout = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Claim_ComplaintDetailLayout, parent, false);
                return new Claim_ComplaintDetailViewHolder(layout);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var viewHolder = holder as Claim_ComplaintDetailViewHolder;
                Complaint complaint = _complaints[position];

                viewHolder.complaintNumberTextView.Text = string.Format("Complaint {0}", complaint.LineNumber);
                viewHolder.assemblyTextView.Text = complaint.AssemblyDescription;
                viewHolder.componentTextView.Text = complaint.ComponentDescription;
                viewHolder.partsAmountTextView.Text = string.Format("Parts Amount: {0}", complaint.PartsAmount);
                viewHolder.laborAmountTextView.Text = string.Format("Labor Amount: {0}", complaint.LaborAmount);
                viewHolder.otherAmountTextView.Text = string.Format("Other Amount: {0}", complaint.OtherAmount);
            }

            public override int ItemCount
            {
                get { return _complaints.Count; }
            }
        }
    }
}
