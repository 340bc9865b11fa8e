/*
 * Shows a full-screen dialog where the user picks a dealer group and a dealership for the claims
 * list filter. OnCreate builds a working ClaimsDesktopFilter from the one stored on User.Instance,
 * and a two-row RecyclerView shows its current choices. Tapping a row calls ShowDetails, which
 * fetches the matching list through eBusinessManager behind a progress dialog, then opens a
 * single-choice picker that updates the working filter. Apply writes the working filter back to
 * User.Instance, Reset clears it, and both let OnDismiss pass the dismissal on to the parent
 * fragment.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MELBETRA.PortableLibrary;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Fragment-hosted dialog; the parent fragment is cast to IDialogInterfaceOnDismissListener
    /// when the filter is applied or reset.
    /// </summary>
    public class ClaimsDesktop_FilterDialogFragment : DialogFragment
    {
        /// <summary>
        /// Binds the two fixed filter rows from the owning fragment's working filter and forwards
        /// row taps back to it.
        /// </summary>
        public class ClaimsFilterListAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// Raised with the tapped row's position; the fragment subscribes OnItemClick in
            /// SetRecyclerView.
            /// </summary>
            public event EventHandler<int> ItemClick;
            /// <summary>
            /// Row positions rather than distinct view types: row 0 is the dealer group and row 1
            /// is the dealership.
            /// </summary>
            private const int VIEW_DEALER_GROUP = 0;
            private const int VIEW_DEALERSHIP = 1;
            public ClaimsDesktop_FilterDialogFragment fragment;
            public ClaimsFilterListAdapter(ClaimsDesktop_FilterDialogFragment pFragment)
            {
                fragment = pFragment;
            }

            /// <summary>
            /// Both rows share one layout, so viewType is not consulted; the holder gets OnClick as
            /// its tap callback.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Filter_ItemLayout, parent, false);
                return new Filter_ItemClickableViewHolder(view, OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // The filter is read at bind time, so after a picker changes it,
                // NotifyItemRangeChanged redraws the rows with the new names.
                ClaimsDesktopFilter claimsDesktopFilter = fragment._claimsDesktopFilter;
                Filter_ItemClickableViewHolder vhItem = holder as Filter_ItemClickableViewHolder;
                if (position == VIEW_DEALER_GROUP)
                {
                    vhItem.titleTextView.Text = "Dealer Group";
                    vhItem.detailTextView.Text = claimsDesktopFilter.DealerGroup.Name;
                }
                else if (position == VIEW_DEALERSHIP)
                {
                    vhItem.titleTextView.Text = "Dealership";
                    vhItem.detailTextView.Text = claimsDesktopFilter.Dealership.Name;
                }
            }

            /// <summary>
            /// Taken from the fragment's FILTER_ITEM_COUNT, which must stay in step with the two
            /// positions handled in OnBindViewHolder.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    return fragment.FILTER_ITEM_COUNT;
                }
            }

            /// <summary>
            /// Relays the holder's tap to whoever subscribed to ItemClick.
            /// </summary>
            void OnClick(int position)
            {
                ItemClick(this, position);
            }
        }

        /// <summary>
        /// Number of rows in the list; also used as the range rebound after a selection.
        /// </summary>
        private int FILTER_ITEM_COUNT = 2;
        /// <summary>
        /// The filter being edited; it is a separate object from User.Instance.ClaimsDesktopFilter
        /// until Apply stores it.
        /// </summary>
        private ClaimsDesktopFilter _claimsDesktopFilter;
        private DealerGroupList _dealerGroupList;
        private DealershipList _dealershipList;
        private ProgressDialog _progressDialog;
        Android.Support.V7.Widget.Toolbar _toolBar;
        RecyclerView _recyclerView;
        RecyclerView.LayoutManager _layoutManager;
        ClaimsFilterListAdapter _adapter;
        /// <summary>
        /// Starts true, so a dismissal that does not come from Apply or Reset is not reported to
        /// the parent fragment.
        /// </summary>
        private bool _dialogCancelled = true;
        /// <summary>
        /// Guards ShowDetails so only one list request runs at a time.
        /// </summary>
        private bool _isLoadingData = false;
        /// <summary>
        /// Replaced for each request; the progress dialog's DismissEvent cancels the current one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Runs before OnViewCreated, so the adapter always has a filter to bind.
            SetClaimsDesktopFilter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.DialogList_Layout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetToolbar(view);
            SetRecyclerView(view);
            SetFooter(view);

        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Dialog d = base.OnCreateDialog(savedInstanceState);
            // The layout's toolbar serves as the title, so the platform title bar is removed.
            d.Window.RequestFeature(WindowFeatures.NoTitle);
            return d;
        }
        public override void OnStart()
        {
            base.OnStart();

            Dialog d = Dialog;
            if (d != null)
            {
                // Set after base.OnStart, which shows the dialog, so the window fills the screen
                // rather than wrapping its content.
                d.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }
        }


        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Only Apply and Reset clear _dialogCancelled, so only those paths let the parent
            // react, for example to reload with the new filter.
            if (!_dialogCancelled)
            {
                (this.ParentFragment as IDialogInterfaceOnDismissListener).OnDismiss(dialog);
            }
        }

        #region Methods

        private void SetToolbar(View view)
        {
            _toolBar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.closeToolbar);
            _toolBar.SetNavigationIcon(Resource.Drawable.xclose512);
            _toolBar.SetNavigationOnClickListener(new ToolBarNavigationClickListener(this));
            _toolBar.Title = "Filter Claims";

        }

        private void SetClaimsDesktopFilter()
        {
            if (User.Instance.ClaimsDesktopFilter != null)
            {
                // Starting from the stored filter means the rows open showing the user's current
                // selection; without one, a default filter is used.
                _claimsDesktopFilter = new ClaimsDesktopFilter(User.Instance.ClaimsDesktopFilter);
            }
            else
            {
                _claimsDesktopFilter = new ClaimsDesktopFilter();
            }
        }

        private void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.filterRecyclerView);
            _layoutManager = new Android.Support.V7.Widget.LinearLayoutManager(this.Activity);
            _recyclerView.SetLayoutManager(_layoutManager);
            _adapter = new ClaimsFilterListAdapter(this);
            _adapter.ItemClick += OnItemClick;
            _recyclerView.SetAdapter(_adapter);
        }

        private void SetFooter(View view)
        {
            var resetFilterButton = view.FindViewById<Button>(Resource.Id.resetFilterButton);
            var applyFilterButton = view.FindViewById<Button>(Resource.Id.applyFilterButton);

            resetFilterButton.Click += ResetFilterButton_Click;
            applyFilterButton.Click += ApplyFilterButton_Click;
        }

        private void ApplyFilterButton_Click(object sender, EventArgs e)
        {
            // A filter equal to a new default one is stored as null, so an unchanged filter and a
            // reset are kept the same way.
            ClaimsDesktopFilter defaultFilter = new ClaimsDesktopFilter();
            if (_claimsDesktopFilter.Equals(defaultFilter))
            {
                User.Instance.ClaimsDesktopFilter = null;
            }
            else {
                User.Instance.ClaimsDesktopFilter = new ClaimsDesktopFilter(_claimsDesktopFilter);            
            }

            // Must be set before Dismiss, because OnDismiss reads it during that call.
            _dialogCancelled = false;
            Dismiss();
        }

        private void ResetFilterButton_Click(object sender, EventArgs e)
        {
            // Clears the stored filter directly, whatever the working filter holds.
            User.Instance.ClaimsDesktopFilter = null;
            _dialogCancelled = false;
            Dismiss();
        }

        private void ShowDetails(int position)
        {
            if (_isLoadingData == false)
            {
                _progressDialog = new ProgressDialog(this.Activity);
                _progressDialog.SetMessage("Loading list...");
                // The dialog cannot be closed by back press or an outside tap, so only its Cancel
                // button ends a pending load early.
                _progressDialog.SetCancelable(false);
                _progressDialog.SetCanceledOnTouchOutside(false);
                _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                _progressDialog.Indeterminate = true;
                _progressDialog.SetButton("Cancel", (s1, e1) => { });
                // Any dismissal of the progress dialog cancels the request tied to the current
                // token source.
                _progressDialog.DismissEvent += (s2, e2) =>
                {
                    _cancellationTokenSource.Cancel();
                };
                _progressDialog.Show();
                // Set before the request starts so a second tap on a row while loading is ignored
                // until a Load method, or a cancelled or failed request, clears it.
                _isLoadingData = true;
                // Created after the DismissEvent handler is attached; the handler reads the field
                // when it fires, so it cancels this request's token.
                _cancellationTokenSource = new CancellationTokenSource();

                switch (position)
                {
                    case 0:
                        // The list request gets the token source created just above; closing the
                        // progress dialog, including through its Cancel button, cancels that
                        // token. The continuation runs on the UI thread because it shows dialogs
                        // and touches the adapter; a cancelled or failed load frees the rows again.
                        eBusinessManager.GetDealerGroupList(_cancellationTokenSource).ContinueWith(arg =>
                        {
                            if (arg.Exception == null && !arg.IsCanceled)
                            {
                                LoadDealerGroupList(arg.Result);
                            }
                            else
                            {
                                _progressDialog.Hide();
                                _isLoadingData = false;
                                if (arg.Exception != null)
                                {
                                    ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                                }
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                        break;
                    case 1:
                        // The dealership request is scoped to the dealer group currently in the
                        // working filter, so the row 1 list depends on the row 0 choice.
                        eBusinessManager.GetDealershipList(_claimsDesktopFilter.DealerGroup.ID, _cancellationTokenSource).ContinueWith(arg =>
                        {
                            if (arg.Exception == null && !arg.IsCanceled)
                            {
                                LoadDealershipList(arg.Result);
                            }
                            else
                            {
                                _progressDialog.Hide();
                                _isLoadingData = false;
                                if (arg.Exception != null)
                                {
                                    ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                                }
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                        break;
                }
            }
        }

        private void OnItemClick(object sender, int position)
        {
            ShowDetails(position);
        }

        /// <summary>
        /// Runs on the UI thread after a successful dealer group request; it frees the rows and
        /// opens the picker.
        /// </summary>
        private void LoadDealerGroupList(DealerGroupList dealerGroupList)
        {
            _progressDialog.Hide();
            _isLoadingData = false;

            // Placeholders with ID 0; unless the user checks another entry, OK applies the "All"
            // group and clears the dealership.
            DealerGroup tempDealerGroup = new DealerGroup() { Name = "All Dealer Groups", ID = 0 };
            Dealership tempDealership = new Dealership() { Name = "All Dealerships", ID = 0 };

            _dealerGroupList = dealerGroupList;
            // Puts the "All" entry at index 0 of the received list, which lines up with the
            // picker's initially checked index 0.
            _dealerGroupList.Items.Insert(0, tempDealerGroup);

            var dealerGroupDialog = new Android.Support.V7.App.AlertDialog.Builder(Activity).
                SetTitle("Select Dealer Group").
                SetCancelable(true).
                SetPositiveButton("OK", (s1, e1) =>
                {
                    // Choosing a group always resets the dealership to "All", since a dealership
                    // picked under the old group may not belong to the new one. For example, in
                    // the list [All, A, B], tapping B and pressing OK sets group B and dealership
                    // "All Dealerships".
                    _claimsDesktopFilter.DealerGroup = tempDealerGroup;
                    _claimsDesktopFilter.Dealership = tempDealership;
                    // Both rows are rebound because a group change also changes the dealership
                    // row.
                    _adapter.NotifyItemRangeChanged(0, this.FILTER_ITEM_COUNT);
                }).
                SetNegativeButton("CANCEL", (object s2, DialogClickEventArgs e2) =>
                {

                }).
                SetSingleChoiceItems(_dealerGroupList.Items.Select(d => d.Name).ToArray(), 0, (s3, e3) =>
                {
                    // e3.Which indexes the same list the names were built from, including the
                    // inserted entry at 0; only OK commits the choice, while CANCEL or back leaves
                    // the filter as it was.
                    tempDealerGroup = _dealerGroupList.Items[e3.Which];
                }).
                Create();
            // Fast scrolling helps with long lists returned by the server.
            dealerGroupDialog.ListView.FastScrollEnabled = true;

            dealerGroupDialog.Show();
        }

        /// <summary>
        /// Same flow as LoadDealerGroupList but changes only the dealership and keeps the chosen
        /// group.
        /// </summary>
        private void LoadDealershipList(DealershipList dealershipList)
        {
            _progressDialog.Hide();
            _isLoadingData = false;

            // Default choice if OK is pressed without tapping another entry.
            Dealership tempDealership = new Dealership() { Name = "All Dealerships", ID = 0 };

            _dealershipList = dealershipList;
            // The "All" entry goes to index 0 so it matches the initially checked item.
            _dealershipList.Items.Insert(0, tempDealership);

            var facilityDialog = new Android.Support.V7.App.AlertDialog.Builder(Activity).
                SetTitle("Select Dealership").
                SetCancelable(true).
                SetPositiveButton("OK", (s1, e1) =>
                {
                    // Only the dealership changes here; both rows are still rebound using
                    // FILTER_ITEM_COUNT.
                    _claimsDesktopFilter.Dealership = tempDealership;
                    _adapter.NotifyItemRangeChanged(0, this.FILTER_ITEM_COUNT);
                }).
                SetNegativeButton("CANCEL", (object s2, DialogClickEventArgs e2) =>
                {

                }).
                SetSingleChoiceItems(_dealershipList.Items.Select(d => d.Name).ToArray(), 0, (s3, e3) =>
                {
                    tempDealership = _dealershipList.Items[e3.Which];
                }).
                Create();
            facilityDialog.ListView.FastScrollEnabled = true;

            facilityDialog.Show();
        }
        #endregion
    }
}
