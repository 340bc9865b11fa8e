/*
 * Edits the user's PPM desktop filter, made of a dealer group and a dealership, in a full-screen
 * dialog fragment. OnCreate builds a working PPMDesktopFilter from the one stored on
 * User.Instance, or a default one, and a two-row list shows its group and dealership names.
 * Tapping a row fetches the matching list from eBusinessManager behind a cancellable progress
 * dialog. The list is then offered in a single-choice alert whose OK writes into the working
 * filter. Apply stores the working filter, or null when it equals a default filter; Reset stores
 * null, and both then notify the parent fragment through its dismiss listener.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Widget;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    public class PPMDesktop_FilterDialogFragment : DialogFragment
    {
        /// <summary>
        /// Number of rows in the list: row 0 is the dealer group and row 1 the dealership.
        /// ItemCount and the refresh range both use it, and OnBindViewHolder must handle each
        /// position below it.
        /// </summary>
        private int FILTER_ITEM_COUNT = 2;

        private DealerGroupList _dealerGroupList;
        private DealershipList _dealershipList;
        private PPMDesktopFilter _ppmDesktopFilter;
        /// <summary>
        /// Stays true unless Apply or Reset is pressed. OnDismiss forwards the dismissal to the
        /// parent fragment only once this has been set false.
        /// </summary>
        private bool _dialogCancelled = true;
        /// <summary>
        /// True from the start of a fetch until its result or error arrives or the progress dialog
        /// is dismissed. Row taps are ignored while it is true.
        /// </summary>
        private bool _isLoadingData = false;
        private ProgressDialog _progressDialog;
        private Android.Support.V7.Widget.Toolbar _toolBar;
        private Android.Support.V7.Widget.RecyclerView _recyclerView;
        private Android.Support.V7.Widget.RecyclerView.LayoutManager _layoutManager;
        private PPMFilterListAdapter _adapter;
        /// <summary>
        /// A new source is made for each fetch, and the progress dialog's dismissal cancels the
        /// current one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public class PPMFilterListAdapter : RecyclerView.Adapter
        {
            // Define view types enumeration
            private const int VIEW_DEALER_GROUP = 0;
            private const int VIEW_DEALERSHIP = 1;

            // Define a public field for the fragment
            public PPMDesktop_FilterDialogFragment _fragment;
            /// <summary>
            /// Raised with the tapped row position. OnClick raises it without a null check, so
            /// SetRecyclerView subscribes before the adapter is set on the RecyclerView.
            /// </summary>
            public event EventHandler<int> ItemClick;

            // Pass in the fragment view and listen for object events
            public PPMFilterListAdapter(PPMDesktop_FilterDialogFragment fragment)
            {
                _fragment = fragment;
            }

            // Create new views (invoked by the layout manager)
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Setup our view holder
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Item_Filter, parent, false);
                // Every row uses the same layout and holder type. The holder receives OnClick,
                // which forwards a position to ItemClick.
                return new Filter_ItemClickableViewHolder(itemView, OnClick);
            }

            // Replace the contents of a view (invoked by the layout manager)
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // Reads the fragment's working filter, not the stored one, so the rows show picks
                // that have not been applied yet.
                var filter = _fragment._ppmDesktopFilter;
                var itemClickableViewHolder = holder as Filter_ItemClickableViewHolder;

                if (position == 0)
                {
                    itemClickableViewHolder.titleTextView.Text = "Dealer Group";
                    // The filter's DealerGroup and Dealership are dereferenced here, so both must
                    // be non-null whenever the rows are bound.
                    itemClickableViewHolder.detailTextView.Text = filter.DealerGroup.Name;   
                }
                else if (position == 1)
                {
                    itemClickableViewHolder.titleTextView.Text = "Dealership";
                    itemClickableViewHolder.detailTextView.Text = filter.Dealership.Name;   
                }
            }

            // Return the total of the list items (invoked by the layout manager)
            public override int ItemCount
            {
                get
                {
                    return _fragment.FILTER_ITEM_COUNT;
                }
            }

            void OnClick(int position)
            {
                ItemClick(this, position);
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The working filter is made before the views exist, because binding the rows reads
            // it.
            SetPPMDesktopFilter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Fragment_Filter, container, false);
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
            var dialog = base.OnCreateDialog(savedInstanceState);
            // RequestFeature has to run before the dialog gets its content, so it is done while
            // the dialog is created.
            dialog.Window.RequestFeature(WindowFeatures.NoTitle); // Remove the default title.
            return dialog;
        }

        public override void OnStart()
        {
            base.OnStart();
            var dialog = Dialog;
            if (dialog != null)
            {
                // The window layout is set in OnStart, once the dialog exists, so that it matches
                // the parent in both directions and fills the screen.
                dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }
        }

        public override void OnDismiss(Android.Content.IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            if (!_dialogCancelled)
            {
                // The cast throws if the parent fragment does not implement
                // IDialogInterfaceOnDismissListener. This dialog must therefore be shown as a
                // child of such a fragment.
                var parentListener = (IDialogInterfaceOnDismissListener)this.ParentFragment;
                parentListener.OnDismiss(dialog);   
            }
        }

        private void SetToolbar(View view)
        {
            // Setup our toolbar
            _toolBar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.Toolbar);
            _toolBar.SetNavigationIcon(Resource.Drawable.ic_close);
            _toolBar.SetNavigationOnClickListener(new ToolBarNavigationClickListener(this));
            _toolBar.Title = "Filter Maintenance";
        }

        private void SetPPMDesktopFilter()
        {
            if (User.Instance.PPMDesktopFilter != null)
            {
                // This is a separate instance built from the stored filter. Row picks assign
                // properties on it only, and the stored filter is replaced only by Apply or Reset.
                _ppmDesktopFilter = new PPMDesktopFilter(User.Instance.PPMDesktopFilter);
            }
            else
            {
                _ppmDesktopFilter = new PPMDesktopFilter();
            }
        }

        private void SetRecyclerView(View view)
        {
            // Setup our filter recycler view
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            _layoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);
            _adapter = new PPMFilterListAdapter(this);
            _adapter.ItemClick += OnItemClick;
            _recyclerView.SetAdapter(_adapter);
        }

        private void SetFooter(View view)
        {
            // Setup our footer buttons
            Button resetFilterButton = view.FindViewById<Button>(Resource.Id.ResetFilterButton);
            Button applyFilterButton = view.FindViewById<Button>(Resource.Id.ApplyFilterButton);
            resetFilterButton.Click += ResetFilterButton_Click;
            applyFilterButton.Click += ApplyFilterButton_Click;
        }

        void ApplyFilterButton_Click(object sender, EventArgs e)
        {
            var defaultFilter = new PPMDesktopFilter();

            // A filter equal to a default one is stored as null, the same state that Reset leaves.
            // Either way no filter is kept.
            if (_ppmDesktopFilter.Equals(defaultFilter))
            {
                User.Instance.PPMDesktopFilter = null;
            }
            else
            {
                // Stores yet another new instance, so later assignments to the working filter in
                // this fragment do not reach the stored object.
                User.Instance.PPMDesktopFilter = new PPMDesktopFilter(_ppmDesktopFilter);
            }

            _dialogCancelled = false;
            Dismiss();
        }

        void ResetFilterButton_Click(object sender, EventArgs e)
        {
            User.Instance.PPMDesktopFilter = null;

            // Reset also counts as a confirmed close, so the parent fragment is notified.
            _dialogCancelled = false;
            Dismiss();
        }

        private void ShowDetails(int position)
        {
            // Position 0 fetches the dealer groups, and position 1 the dealerships of the working
            // filter's current dealer group. A tap while a fetch runs does nothing.
            if (!_isLoadingData)
            {
                // Setup our progress dialog
                _progressDialog = new ProgressDialog(Activity);
                _progressDialog.SetMessage("Loading list...");
                _progressDialog.SetCancelable(false);
                _progressDialog.SetCanceledOnTouchOutside(false);
                _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                _progressDialog.Indeterminate = true;
                // The handler is empty because pressing the button dismisses the progress dialog,
                // and its DismissEvent handler does the cancelling.
                _progressDialog.SetButton("Cancel", (s1, e1) =>
                { });
                // A dismissal cancels the token and ends the load, so the rows take taps again.
                _progressDialog.DismissEvent += (s2, e2) => {
                    _cancellationTokenSource.Cancel();
                    _isLoadingData = false;
                };
                _progressDialog.Show();

                _isLoadingData = true;
                _cancellationTokenSource = new CancellationTokenSource();

                switch (position)
                {
                    // Continuations run through the current synchronization context, the UI thread
                    // of this click, so they may touch dialogs and the adapter.
                    case 0:
                        // Go and get the dealer group list information
                        eBusinessManager.GetDealerGroupList(_cancellationTokenSource)
                            .ContinueWith(arg =>
                            {
                                // A cancelled task means the progress dialog was already dismissed
                                // and its handler has reset _isLoadingData, so nothing is left to
                                // do.
                                if (arg.IsCanceled)
                                    return;
                                if (arg.Exception == null)
                                {
                                    LoadDealerGroupList(arg.Result);
                                }
                                else
                                {
                                    // Hide does not raise DismissEvent, so the token is not
                                    // cancelled and the loading flag has to be reset by hand.
                                    _progressDialog.Hide();
                                    _isLoadingData = false;
                                    // arg.Exception is an AggregateException, and its inner
                                    // exception is the one handed to the handler.
                                    ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                                }
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                        break;
                        
                    // Sends the ID of the dealer group in the working filter. That is 0 when the
                    // inserted "All Dealer Groups" entry is the one selected.
                    case 1:
                        // Go and get the dealership list information
                        eBusinessManager.GetDealershipList(_ppmDesktopFilter.DealerGroup.ID, _cancellationTokenSource)
                            .ContinueWith(arg =>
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
                }
            }
        }

        void OnItemClick(object sender, int position)
        {
            ShowDetails(position);
        }

        void LoadDealerGroupList(DealerGroupList dealerGroupList)
        {
            _progressDialog.Hide();
            // The load counts as over once results arrive, so row taps are accepted again while
            // the choice dialog below is open.
            _isLoadingData = false;

            // Pending choices start at the "All" entries, matching preselected item 0. OK with no
            // tap therefore picks "All Dealer Groups".
            var tempDealerGroup = new DealerGroup
            {
                Name = "All Dealer Groups",
                ID = 0
            };
            var tempDealership = new Dealership
            {
                Name = "All Dealerships",
                ID = 0
            };

            _dealerGroupList = dealerGroupList;
            // The entry is inserted into the fetched list itself, so index 0 of Items is the "All"
            // entry and e3.Which maps straight onto Items.
            _dealerGroupList.Items.Insert(0, tempDealerGroup);

            var builder = new Android.Support.V7.App.AlertDialog.Builder(Activity)
                .SetTitle("Select Dealer Group")
                .SetCancelable(true)
                .SetPositiveButton("OK", (s1, e1) =>
                {
                    // The user has selected the dealer group
                    _ppmDesktopFilter.DealerGroup = tempDealerGroup;
                    // Any confirmed group, even the one already chosen, resets the dealership to
                    // "All Dealerships".
                    _ppmDesktopFilter.Dealership = tempDealership;
                    // Both rows are refreshed, because both values may have changed.
                    _adapter.NotifyItemRangeChanged(0, FILTER_ITEM_COUNT);
                })
                .SetNegativeButton("CANCEL", (s2, e2) => { })
                .SetSingleChoiceItems(_dealerGroupList.Items.Select(d => d.Name).ToArray(), 0, (s3, e3) =>
                {
                    tempDealerGroup = _dealerGroupList.Items[e3.Which];
                });

            var dialog = builder.Create();
            // Fast scrolling helps with long lists of names.
            dialog.ListView.FastScrollEnabled = true;
            dialog.Show();
        }

        void LoadDealershipList(DealershipList dealershipList)
        {
            _progressDialog.Hide();
            _isLoadingData = false;

            var tempDealership = new Dealership
            {
                Name = "All Dealerships",
                ID = 0
            };

            _dealershipList = dealershipList;
            // Same index alignment as the dealer group list: position 0 is "All Dealerships", and
            // the fetched entries follow from position 1.
            _dealershipList.Items.Insert(0, tempDealership);

            var builder = new Android.Support.V7.App.AlertDialog.Builder(Activity)
                .SetTitle("Select Dealership")
                .SetCancelable(true)
                .SetPositiveButton("OK", (s1, e1) =>
                {
                    // The user has selected the dealership
                    _ppmDesktopFilter.Dealership = tempDealership;
                    // Only the dealership changes here, but both rows are refreshed through the
                    // same range.
                    _adapter.NotifyItemRangeChanged(0, FILTER_ITEM_COUNT);
                })
                .SetNegativeButton("CANCEL", (s2, e2) => { })
                .SetSingleChoiceItems(_dealershipList.Items.Select(d => d.Name).ToArray(), 0, (s3, e3) =>
                {
                    tempDealership = _dealershipList.Items[e3.Which];
                });

            var dialog = builder.Create();
            dialog.ListView.FastScrollEnabled = true;
            dialog.Show();
        }
    }
}
