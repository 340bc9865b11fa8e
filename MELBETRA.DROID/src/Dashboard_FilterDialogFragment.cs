/*
 * Presents a full-screen dialog for editing the dashboard filter on a working object built from
 * the user's saved filter, and writes the result back to the user when Apply or Reset is pressed.
 * The nested adapter shows three fixed rows (dealer group, dealership and report date), reading
 * their text from the fragment's filter on each bind. A tap on a row goes through ItemClick to
 * ShowDetails, which either fetches a list behind a progress dialog and then offers a
 * single-choice picker, or opens the nested date picker. Each picker writes into the working
 * filter and refreshes all three rows. Only Apply and Reset let the dismissal reach the parent
 * fragment, which must implement IDialogInterfaceOnDismissListener.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    public class Dashboard_FilterDialogFragment : DialogFragment
    {
        #region Objects and Variables

        /// <summary>
        /// Working filter: the rows read it and the pickers write it, and User.Instance only
        /// receives it on Apply.
        /// </summary>
        private DashboardFilter _dashboardFilter;
        /// <summary>
        /// Kept after a load so the single-choice callback can map the tapped index back to an
        /// item, with index 0 being the inserted All entry.
        /// </summary>
        private DealerGroupList _dealerGroupList;
        private DealershipList _dealershipList;
        /// <summary>
        /// Recreated on each list load. The load callbacks hide it, and dismissing it cancels the
        /// current request.
        /// </summary>
        private ProgressDialog _progressDialog;

        //  interface
        private Android.Support.V7.Widget.Toolbar _toolBar;
        private RecyclerView _recyclerView;
        private RecyclerView.LayoutManager _layoutManager;
        private DashboardFilterListAdapter _adapter;
        /// <summary>
        /// Number of filter rows. The adapter returns it as ItemCount, and every picker callback
        /// refreshes that many rows starting at index 0.
        /// </summary>
        private int FILTER_ITEM_COUNT = 3;

        // external
        private bool _dialogCancelled = true;

        //  resource sharing
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isLoadingData = false;

        #endregion



        #region Fragment Lifecycle

        /// <summary>
        /// The filter is built here, before any view exists, so the adapter attached in
        /// OnViewCreated always has a filter to bind.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //  RETRIEVE FILTER
            SetDashboardFilter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.DashboardFilterDialogFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            //  CREATE INTERFACE
            SetToolbar(view);
            SetRecyclerView(view);
            SetFooter(view);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            // The no-title feature must be requested before the dialog content is set, and it
            // leaves the layout's own toolbar as the only header.
            dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            return dialog;
        }

        public override void OnStart()
        {
            base.OnStart();

            var dialog = this.Dialog;
            if (dialog != null)
            {
                // Done in OnStart because the dialog window exists by then; MatchParent on both
                // axes makes the dialog fill the screen.
                dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }
        }

        //  PASS THIS FRAGMENT TO HOME FRAGMENT
        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            // A close by any route other than Apply or Reset leaves _dialogCancelled true, so the
            // parent is not told.
            if (!_dialogCancelled)
            {
                ((IDialogInterfaceOnDismissListener)ParentFragment).OnDismiss(dialog);
            }
        }

        #endregion



        #region Interface


        private void SetToolbar(View view)
        {
            _toolBar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarMain);
            _toolBar.SetNavigationIcon(Resource.Drawable.ic_close_white);
            _toolBar.SetNavigationOnClickListener(new ToolBarNavigationClickListener(this));
            _toolBar.Title = "Filter Dashboard";
        }

        private void SetDashboardFilter()
        {
            //  USER HAS EXISTING FILTER
            if (User.Instance.DashboardFilter != null)
            {
                // A new DashboardFilter is built from the saved one rather than holding the saved
                // object itself, and the saved filter is replaced only on Apply or Reset.
                _dashboardFilter = new DashboardFilter(User.Instance.DashboardFilter);
            }
            else
            {
                _dashboardFilter = new DashboardFilter();
            }
        }

        private void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _layoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);
            // The adapter keeps this fragment and reads _dashboardFilter at bind time, so filter
            // edits show once the rows are notified.
            _adapter = new DashboardFilterListAdapter(this);
            _adapter.ItemClick += OnItemClick;
            _recyclerView.SetAdapter(_adapter);
        }

        private void SetFooter(View view)
        {
            Button resetButton = view.FindViewById<Button>(Resource.Id.resetButton);
            Button applyButton = view.FindViewById<Button>(Resource.Id.applyButton);

            resetButton.Click += ResetFilterButton_Click;
            applyButton.Click += ApplyFilterButton_Click;
        }




        /// <summary>
        /// Shows the progress dialog while loading data
        /// </summary>
        private void ShowProgressDialog()
        {
            _progressDialog = new ProgressDialog(Activity);
            _progressDialog.SetMessage("Loading list...");
            // With back and outside touches blocked, the Cancel button is the only way for the
            // user to dismiss the dialog and cancel the request.
            _progressDialog.SetCancelable(false);
            _progressDialog.SetCanceledOnTouchOutside(false);
            _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            _progressDialog.Indeterminate = true;
            _progressDialog.SetButton("Cancel", (s1, e1) => { });
            // Dismissing the progress dialog cancels the pending request and ends the load. The Cancel button has an
            // empty handler because pressing it already dismisses the dialog, which triggers this
            // event.
            _progressDialog.DismissEvent += (s2, e2) => { _cancellationTokenSource.Cancel(); _isLoadingData = false; };

            _progressDialog.Show();
        }

        #endregion



        #region Event Handler

        /// <summary>
        /// A filter equal to a freshly constructed default is saved as null, so the default filter
        /// and no filter are stored the same way. Otherwise a new DashboardFilter built from the
        /// working one is stored instead of the working object.
        /// </summary>
        private void ApplyFilterButton_Click(object sender, EventArgs e)
        {
            //  check if filter is not changed
            var templateFilter = new DashboardFilter();

            if (_dashboardFilter.Equals(templateFilter))
            {
                User.Instance.DashboardFilter = null;
            }
            else
            {
                User.Instance.DashboardFilter = new DashboardFilter(_dashboardFilter);
            }

            // Cleared before Dismiss because OnDismiss checks this flag to decide whether to
            // notify the parent.
            _dialogCancelled = false;
            this.Dismiss();
        }

        private void ResetFilterButton_Click(object sender, EventArgs e)
        {
            // Reset ignores the working filter: it clears the saved filter and notifies the parent
            // in the same way as Apply.
            User.Instance.DashboardFilter = null;

            _dialogCancelled = false;
            this.Dismiss();
        }

        /// <summary>
        /// Maps a row position to its editor: rows 0 and 1 load lists from eBusinessManager, row 2
        /// opens the date picker, and any other position does nothing.
        /// </summary>
        private void ShowDetails(int position)
        {
            if (_isLoadingData)
            {
                return;
            }
            else
            {
                switch (position)
                {
                    case 0:
                        _isLoadingData = true;
                        _cancellationTokenSource = new CancellationTokenSource();
                        ShowProgressDialog();
                        // Only one list load runs at a time: _isLoadingData is set before the
                        // request and cleared in the load callback (or on Cancel or a failure), so taps on any row are ignored
                        // until the list dialog appears. The continuation runs on the UI thread so
                        // the dialog can be built there.
                        eBusinessManager.GetDealerGroupList(_cancellationTokenSource).ContinueWith(arg =>
                        {
                            // A cancelled task returns without touching the dialogs, because the
                            // DismissEvent handler has already cleared _isLoadingData.
                            if (arg.IsCanceled)
                                return;
                            if (arg.Exception == null)
                            {
                                LoadDealerGroupList(arg.Result);
                            }
                            else
                            {
                                _progressDialog.Hide();
                                _isLoadingData = false;
                                // The inner exception is passed so the handler receives the
                                // underlying error rather than the task's AggregateException.
                                ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                        break;

                    case 1:
                        _isLoadingData = true;
                        _cancellationTokenSource = new CancellationTokenSource();
                        ShowProgressDialog();
                        // Dealerships are fetched for the currently chosen dealer group's ID;
                        // after 'All Dealer Groups' is picked, that ID is 0.
                        eBusinessManager.GetDealershipList(_dashboardFilter.DealerGroup.ID, _cancellationTokenSource).ContinueWith(arg =>
                        {
                            if (arg.IsCanceled)
                                return;
                            if (arg.Exception == null)
                            {
                                LoadDealershipList(arg.Result);
                            }
                            else
                            {
                                _progressDialog.Hide();
                                _isLoadingData = false;
                                ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                        break;

                    case 2:
                        // The picker opens on the current report date. Choosing a date also turns
                        // off KeepUpdated, and then refreshes every row.
                        DatePickerFragment dialogFragment = DatePickerFragment.NewInstance(selectedDate => {
                            _dashboardFilter.ReportDate = selectedDate;
                            _dashboardFilter.KeepUpdated = false;
                            _adapter.NotifyItemRangeChanged(0, FILTER_ITEM_COUNT);
                        }, _dashboardFilter.ReportDate);

                        dialogFragment.Show(FragmentManager, "REPORT_DATE_PICKER_FRAGMENT");
                        break;
                }
            }
        }
        #endregion



        #region Callbacks

        private void OnItemClick(object sender, int position)
        {
            ShowDetails(position);
        }


        /// <summary>
        /// Loads a list of DealerGroup
        /// </summary>
        /// <param name="dealerGroupList">Dealer group list.</param>
        private void LoadDealerGroupList(DealerGroupList dealerGroupList)
        {
            // Hide, unlike Dismiss, does not raise the progress dialog's DismissEvent, so the
            // completed request is not cancelled here.
            _progressDialog.Hide();
            _isLoadingData = false;

            //  add 'All Dealer Groups' option in place
            var tempDealerGroup = new DealerGroup()
            {
                Name = "All Dealer Groups",
                ID = 0
            };

            // Picking any dealer group also resets the dealership to this 'All Dealerships' entry,
            // so a dealership chosen under the previous group is cleared.
            var tempDealership = new Dealership()
            {
                Name = "All Dealerships",
                ID = 0
            };

            //  add dealer group with ALL option
            _dealerGroupList = dealerGroupList;
            // The fetched list is changed in place. Inserting at 0 shifts every fetched group down
            // by one, so picker index i maps directly to Items[i].
            _dealerGroupList.Items.Insert(0, tempDealerGroup);

            // tempDealerGroup starts as the All entry, which matches the preselected index 0, so
            // pressing OK without a tap selects All. For example, tapping the third row sets it to
            // Items[2], the second fetched group. CANCEL or back discards the choice and leaves
            // the filter unchanged.
            Android.Support.V7.App.AlertDialog dlg = new Android.Support.V7.App.AlertDialog.Builder(Activity)
                .SetTitle("Select Dealer Group")
                .SetCancelable(true)
                .SetPositiveButton("OK", (s1, e1) =>
                    {
                        _dashboardFilter.DealerGroup = tempDealerGroup;
                        _dashboardFilter.Dealership = tempDealership;
                        _adapter.NotifyItemRangeChanged(0, FILTER_ITEM_COUNT);
                    })
                .SetNegativeButton("CANCEL", (s2, e2) => { })
                .SetSingleChoiceItems(_dealerGroupList.Items.Select(d => d.Name).ToArray(), 0, (s3, e3) =>
                    {
                        tempDealerGroup = _dealerGroupList.Items[e3.Which];
                    })
                .Create();

            dlg.ListView.FastScrollEnabled = true;
            dlg.Show();
        }

        /// <summary>
        /// Loads a list of Dealership
        /// </summary>
        /// <param name="dealershipList">Dealership list.</param>
        private void LoadDealershipList(DealershipList dealershipList)
        {
            _progressDialog.Hide();
            _isLoadingData = false;

            //  add 'All Dealerships' option in place
            var tempDealership = new Dealership()
            {
                Name = "All Dealerships",
                ID = 0
            };

            //  add dealership with ALL option
            _dealershipList = dealershipList;
            // As with dealer groups, index 0 becomes the All entry and picker indices map directly
            // to Items.
            _dealershipList.Items.Insert(0, tempDealership);

            Android.Support.V7.App.AlertDialog dlg = new Android.Support.V7.App.AlertDialog.Builder(Activity)
                .SetTitle("Select Dealership")
                .SetCancelable(true)
                .SetPositiveButton("OK", (s1, e1) =>
                    {
                        // Only the dealership changes here; the chosen dealer group is kept.
                        _dashboardFilter.Dealership = tempDealership;
                        _adapter.NotifyItemRangeChanged(0, FILTER_ITEM_COUNT);
                    })
                .SetNegativeButton("CANCEL", (s2, e2) => { })
                .SetSingleChoiceItems(_dealershipList.Items.Select(d => d.Name).ToArray(), 0, (s3, e3) =>
                {
                    tempDealership = _dealershipList.Items[e3.Which];
                })
                .Create();

            dlg.ListView.FastScrollEnabled = true;
            dlg.Show();
        }


        #endregion



        #region Adapter

        /// <summary>
        /// Row positions double as row kinds: position 0 is the dealer group, 1 the dealership and
        /// 2 the report date.
        /// </summary>
        public class DashboardFilterListAdapter : RecyclerView.Adapter
        {
            private const int VIEW_DEALER_GROUP = 0;
            private const int VIEW_DEALERSHIP = 1;
            private const int VIEW_REPORT_DATE = 2;

            public Dashboard_FilterDialogFragment _fragment;

            public DashboardFilterListAdapter(Dashboard_FilterDialogFragment fragment)
            {
                _fragment = fragment;
            }

            public event EventHandler<int> ItemClick;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.DashboardFilterDialogFragmentItem, parent, false);

                // OnClick is handed to the holder; when it is invoked with a position, it raises
                // ItemClick.
                return new Filter_ItemClickableViewHolder(itemView, OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var filter = _fragment._dashboardFilter;
                Filter_ItemClickableViewHolder vh = holder as Filter_ItemClickableViewHolder;

                //  bind list item
                if (position == VIEW_DEALER_GROUP)
                {
                    vh.titleTextView.Text = "Dealer Group";
                    // filter.DealerGroup and filter.Dealership are dereferenced without checks, so
                    // the filter must hold both.
                    vh.detailTextView.Text = filter.DealerGroup.Name;
                }
                else if (position == VIEW_DEALERSHIP)
                {
                    vh.titleTextView.Text = "Dealership";
                    vh.detailTextView.Text = filter.Dealership.Name;
                }
                else if (position == VIEW_REPORT_DATE)
                {
                    vh.titleTextView.Text = "Report Date";
                    // Shows the current culture's abbreviated month name, a zero-padded day and a
                    // four-digit year.
                    vh.detailTextView.Text = filter.ReportDate.ToString("MMM dd, yyyy");
                }
            }

            public override int ItemCount {
                get { return _fragment.FILTER_ITEM_COUNT; }
            }

            private void OnClick(int position)
            {
                ItemClick(this, position);
            }
        }

        #endregion



        #region Handler

        /// <summary>
        /// Wraps a DatePickerDialog and passes the chosen date to a callback given at creation.
        /// </summary>
        public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
        {
            private Action<DateTime> _dateSelectedHandler = delegate { };
            private DateTime currentDate = DateTime.Now;

            /// <summary>
            /// Stores the callback and the starting date on a new instance. The empty-delegate
            /// default applies only when the constructor is used directly.
            /// </summary>
            public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected, DateTime reportDate)
            {
                DatePickerFragment frag = new DatePickerFragment();
                frag._dateSelectedHandler = onDateSelected;
                frag.currentDate = reportDate;

                return frag;
            }

            public override Dialog OnCreateDialog(Bundle savedInstanceState)
            {
                // Android months are zero-based, so one is subtracted here and added back in
                // OnDateSet; for example, Month 3 is passed as 2.
                return new DatePickerDialog(Activity, this, currentDate.Year, currentDate.Month - 1, currentDate.Day);
            }

            public void OnDateSet(Android.Widget.DatePicker view, int year, int monthOfYear, int dayOfMonth)
            {
                //  evaluate DateTime value
                DateTime selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);
                _dateSelectedHandler(selectedDate);
            }

        }
        #endregion
    }

    /// <summary>
    /// Passes the item view to the base holder and adds nothing else.
    /// </summary>
    public class Home_HeaderViewHolder : RecyclerView.ViewHolder
    {
        public Home_HeaderViewHolder(View itemView) : base(itemView)
        {
        }
    }
}
