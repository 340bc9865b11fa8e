/*
 * Shows the contract quick facts page of the dashboard as a swipe-to-refresh list with a single
 * row. That row is a loading placeholder, a 'no results' placeholder, or a nested list with a
 * header, a column chart and four clickable count rows. RefreshData fetches ContractQuickFacts on
 * a worker task and then, back on the UI thread, stores the result on the fragment and rebinds the
 * row; both nested adapters read the data from there. The outer adapter picks the row's view type
 * from the fragment's stored data and its reload flag. Taps on count rows pass up from the inner
 * adapter and open Dashboard_ContractDetailsActivity with the chosen period and count.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Com.Syncfusion.Charts;
using Com.Syncfusion.Charts.Enums;
using MELBETRA.PortableLibrary;
using Color = Android.Graphics.Color;

namespace MELBETRA.DROID
{
    public class Dashboard_ContractsFragment : Android.Support.V4.App.Fragment
    {
        RecyclerView _recyclerView;
        RecyclerView.LayoutManager _layoutManager;
        SwipeRefreshLayout _swipeRefreshLayout;
        ContractsListAdapter _adapter;

        /// <summary>
        /// Last successfully fetched quick facts, null until the first fetch succeeds; a failed
        /// fetch leaves the previous value in place, so older data stays on screen.
        /// </summary>
        ContractQuickFacts _contractQuickFacts;
        View _rootView;
        /// <summary>
        /// True from the start of RefreshData until its continuation runs; the outer adapter reads
        /// it to choose the loading row, and the swipe handler reads it to ignore pulls during a
        /// fetch.
        /// </summary>
        bool _isReloadingData;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _isReloadingData = false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Dashboard_ContractsFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _rootView = view;

            SetRecyclerView(view);
            SetSwipeRefreshLayout(view);

            // Fetches only when no data is held, so a view rebuilt on the same fragment instance
            // reuses the data already kept here instead of fetching again.
            if (_contractQuickFacts == null)
                RefreshData();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Pairs with the subscription in SetSwipeRefreshLayout, which runs again for each new
            // view, so handlers do not accumulate on a discarded layout.
            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
        }

        void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _layoutManager = new LinearLayoutManager(Activity);
            // The adapter keeps a reference to this fragment and reads _contractQuickFacts and
            // _isReloadingData from it on every count, view type and bind call.
            _adapter = new ContractsListAdapter(this, Activity);

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
        }

        void SetSwipeRefreshLayout(View view)
        {
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.color_refreshSpinner);
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
        }

        void SwipeRefreshLayout_Refresh(object sender, System.EventArgs e)
        {
            // A pull while a fetch is still running starts no second fetch.
            if (!_isReloadingData)
            {
                RefreshData();
            }
        }

        void RefreshData()
        {
            // Set before the task starts so that any layout pass during the fetch shows the
            // loading row while no data is held yet.
            _isReloadingData = true;

            // Only the page the user sees updates the shared bottom toolbar; the parent is looked
            // up by its "DASHBOARD" tag in the activity's platform fragment manager and must be a
            // Dashboard_ViewPagerFragment for the cast to succeed.
            if (UserVisibleHint)
            {
                ((Dashboard_ViewPagerFragment)Activity.FragmentManager.FindFragmentByTag("DASHBOARD")).UpdateToolBarBottom(true);
            }

            // The fetch runs off the UI thread; the continuation is posted back to the calling
            // thread's context so it can touch views, the adapter and the data it reads.
            Task.Factory.StartNew(() => {
                return new DashboardBroker().GetContractQuickFacts();
            }).ContinueWith((task) => {
                // Cleared before the IsAdded check, so the flag is reset even when the fragment
                // has been detached and nothing else is updated.
                _isReloadingData = false;
                // After detachment the Activity and the views may be gone, so the remaining UI
                // work is skipped.
                if (!IsAdded)
                    return;
                _swipeRefreshLayout.Refreshing = false;

                if (UserVisibleHint)
                {
                    ((Dashboard_ViewPagerFragment)Activity.FragmentManager.FindFragmentByTag("DASHBOARD")).UpdateToolBarBottom(false);
                }

                // On failure the stored data is left unchanged, and the inner exception (the one
                // thrown by the broker, which the task wraps) is reported through
                // ExceptionHandler.
                if (task.Exception == null)
                    _contractQuickFacts = task.Result;
                else
                    ExceptionHandler.HandleException(Activity, task.Exception.InnerException);

                // Rebinds the only row; because GetItemViewType is asked again, the row can switch
                // from loading to quick facts or to 'no results', depending on the new state.
                _adapter.NotifyItemRangeChanged(0, 1);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Adapter for the fragment's one-row list, whose view type comes from the fragment's
        /// state: data present gives quick facts, otherwise a running fetch gives loading,
        /// otherwise no results.
        /// </summary>
        public class ContractsListAdapter : RecyclerView.Adapter
        {
            const int VIEW_LOADING = 0;
            const int VIEW_CONTRACT_QUICK_FACTS = 1;
            const int VIEW_NO_RESULTS = 2;

            Dashboard_ContractsFragment _fragment;
            Context _context;

            public ContractsListAdapter(Dashboard_ContractsFragment fragment, Context context)
            {
                _fragment = fragment;
                _context = context;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder;

                if (viewType == VIEW_CONTRACT_QUICK_FACTS)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ContractQuickFactsListItemRow, parent, false);
                    viewHolder = new Dashboard_ContractQuickFactsListViewHolder(view);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResultsItemRow, parent, false);
                    // Placeholder rows take half the list's current height, e.g. 600 pixels in a
                    // list 1200 pixels tall.
                    view.LayoutParameters.Height = parent.Height / 2;
                    view.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.color_blm_primary_light)));
                    viewHolder = new General_NoResultsViewHolder(view);
                }
                else // Default to loading
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_LoadingItemRow, parent, false);
                    view.LayoutParameters.Height = parent.Height / 2;
                    view.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.color_blm_primary_light)));
                    viewHolder = new General_LoadingViewHolder(view);
                }

                return viewHolder;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // Only the quick facts row needs binding; the loading and no-results rows show
                // fixed layouts.
                if (holder.GetType() == typeof(Dashboard_ContractQuickFactsListViewHolder))
                {
                    Dashboard_ContractQuickFactsListViewHolder viewHolder = holder as Dashboard_ContractQuickFactsListViewHolder;

                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    viewHolder.recyclerView.SetLayoutManager(layoutManager);

                    // A new inner adapter and layout manager are made on every bind, each taking
                    // the data held at that moment, so a rebind after a refresh shows the new
                    // counts; its ItemClick is routed to OnItemClick here.
                    ContractQuickFactsListAdapter adapter = new ContractQuickFactsListAdapter(_context, _fragment._contractQuickFacts);
                    adapter.ItemClick += OnItemClick;

                    viewHolder.recyclerView.SetAdapter(adapter);
                }
            }

            public override int ItemCount
            {
                get
                {
                    ContractQuickFacts contractQuickFacts = _fragment._contractQuickFacts;
                    bool isReloadingData = _fragment._isReloadingData;

                    // Every branch yields one row; the state decides only which view type
                    // GetItemViewType gives that row.
                    if (contractQuickFacts != null)
                        return 1;
                    else if (isReloadingData)
                        return 1;

                    return 1; // Show 'No Results' placeholder
                }
            }

            public override int GetItemViewType(int position)
            {
                ContractQuickFacts contractQuickFacts = _fragment._contractQuickFacts;
                bool isReloadingData = _fragment._isReloadingData;

                if (contractQuickFacts != null)
                    return VIEW_CONTRACT_QUICK_FACTS;
                else if (isReloadingData)
                    return VIEW_LOADING;

                return VIEW_NO_RESULTS; // Show 'No Results' placeholder
            }

            public void OnItemClick(object sender, int position)
            {
                ShowDetails(position);
            }

            /// <summary>
            /// Maps the inner list position to a period label and its count, reading the fragment's
            /// data at tap time, and passes both as extras to Dashboard_ContractDetailsActivity.
            /// Positions 2 to 5 match the count rows of ContractQuickFactsListAdapter; any other
            /// position sends 0 and an empty label.
            /// </summary>
            void ShowDetails(int position)
            {
                Intent intent = new Intent();
                ContractQuickFacts contractQuickFacts = _fragment._contractQuickFacts;
                int selectedValue = 0;
                string selectedDetails = string.Empty;

                switch (position)
                {
                    case 2: // Today
                        {
                            selectedDetails = "Today";
                            selectedValue = contractQuickFacts.ContractCountToday;
                        }
                        break;
                    case 3: // MTD
                        {
                            selectedDetails = "MTD";
                            selectedValue = contractQuickFacts.ContractCountMTD;
                        }
                        break;
                    case 4: // YTD
                        {
                            selectedDetails = "YTD";
                            selectedValue = contractQuickFacts.ContractCountYTD;
                        }
                        break;
                    case 5: // ITD
                        {
                            selectedDetails = "ITD";
                            selectedValue = contractQuickFacts.ContractCountITD;
                        }
                        break;
                }

                intent.SetClass(_context, typeof(Dashboard_ContractDetailsActivity));
                intent.PutExtra("SELECTED_VALUE", selectedValue);
                intent.PutExtra("SELECTED_DETAILS", selectedDetails);

                _context.StartActivity(intent);
            }
        }

        /// <summary>
        /// Inner list of six fixed rows: position 0 is the header, 1 the chart, and 2 to 5 the
        /// Today, MTD, YTD and ITD counts. It holds the quick facts passed at construction and
        /// reads them in every bind.
        /// </summary>
        public class ContractQuickFactsListAdapter : RecyclerView.Adapter
        {
            const int VIEW_HEADER = 0;
            const int VIEW_ITEM = 1;
            const int VIEW_GRAPH = 2;

            Context _context;
            ContractQuickFacts _contractQuickFacts;

            public event EventHandler<int> ItemClick;

            public ContractQuickFactsListAdapter(Context context, ContractQuickFacts contractQuickFacts)
            {
                _context = context;
                _contractQuickFacts = contractQuickFacts;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder;

                if (viewType == VIEW_ITEM)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ItemClickableListItemRow, parent, false);
                    // The holder receives OnItemClick as its tap callback, so a tap raises this
                    // adapter's ItemClick with the row position.
                    viewHolder = new Dashboard_ItemClickableViewHolder(view, OnItemClick);
                }
                else if (viewType == VIEW_HEADER)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_HeaderListItemRow, parent, false);
                    viewHolder = new Dashboard_HeaderViewHolder(view);
                }
                else // Default to graph
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_GraphListItemRow, parent, false);
                    viewHolder = new Dashboard_GraphViewHolder(view);
                }

                return viewHolder;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Dashboard_ItemClickableViewHolder))
                {
                    Dashboard_ItemClickableViewHolder viewHolder = holder as Dashboard_ItemClickableViewHolder;

                    // Positions line up with GetItemViewType, which makes every position from 2 on
                    // a clickable item.
                    switch (position)
                    {
                        case 2: // Today
                            viewHolder.titleTextView.Text = "TODAY";
                            // N0 formats with the current culture's group separator and no
                            // decimals, e.g. 12345 becomes 12,345 in an English culture.
                            viewHolder.detailTextView.Text = _contractQuickFacts.ContractCountToday.ToString("N0");

                            break;
                        case 3: // MTD
                            viewHolder.titleTextView.Text = "MTD";
                            viewHolder.detailTextView.Text = _contractQuickFacts.ContractCountMTD.ToString("N0");
                            break;
                        case 4: // YTD
                            viewHolder.titleTextView.Text = "YTD";
                            viewHolder.detailTextView.Text = _contractQuickFacts.ContractCountYTD.ToString("N0");
                            break;
                        case 5: // ITD
                            viewHolder.titleTextView.Text = "ITD";
                            viewHolder.detailTextView.Text = _contractQuickFacts.ContractCountITD.ToString("N0");
                            break;
                    }
                }
                else if (holder.GetType() == typeof(Dashboard_HeaderViewHolder))
                {
                    Dashboard_HeaderViewHolder viewHolder = holder as Dashboard_HeaderViewHolder;
                    viewHolder.headerTitleTextView.Text = "Contract Quick Facts";
                }
                else if (holder.GetType() == typeof(Dashboard_GraphViewHolder))
                {
                    Dashboard_GraphViewHolder viewHolder = holder as Dashboard_GraphViewHolder;

                    // A recycled holder may still hold an earlier chart, so it is cleared before
                    // the new chart is added.
                    viewHolder.graphFrameLayout.RemoveAllViews();
                    viewHolder.graphFrameLayout.AddView(GetChartContent(_contractQuickFacts));
                }
            }

            public override int ItemCount
            {
                get { return 6; }
            }

            public override int GetItemViewType(int position)
            {
                if (position == 0)
                    return VIEW_HEADER;
                else if (position == 1)
                    return VIEW_GRAPH;

                return VIEW_ITEM;
            }

            void OnItemClick(int position)
            {
                // Forwards the holder's tap to subscribers; ContractsListAdapter subscribes when
                // it binds.
                ItemClick(this, position);
            }

            /// <summary>
            /// Builds a new column chart on each call from three of the counts, Today, MTD and YTD,
            /// shown as categories on the primary axis and as values on a numeric axis.
            /// </summary>
            View GetChartContent(ContractQuickFacts contractQuickFacts)
            {
                SfChart chart = new SfChart(_context);
                chart.Title.Text = "";
                chart.Title.TextSize = 15;
                chart.Title.TextAlignment = Android.Views.TextAlignment.TextStart;
                chart.SetBackgroundColor(Color.White);

                // Set up Legend
                chart.Legend.Visibility = Com.Syncfusion.Charts.Enums.Visibility.Gone;
                chart.Legend.ToggleSeriesVisibility = true;

                // Set up primary axis
                CategoryAxis primaryAxis = new CategoryAxis();
                primaryAxis.LabelPlacement = LabelPlacement.BetweenTicks;
                chart.PrimaryAxis = primaryAxis;

                // Set up secondary axis
                NumericalAxis secondaryAxis = new NumericalAxis();
                // The value axis starts at zero, so column heights stay in proportion to the
                // counts.
                secondaryAxis.Minimum = 0;
                secondaryAxis.LabelStyle.LabelFormat = "#,###,###";
                secondaryAxis.RangePadding = NumericalPadding.Auto;
                chart.SecondaryAxis = secondaryAxis;

                // Set up data
                ObservableArrayList observableArrayList = new ObservableArrayList();
                observableArrayList.Add(new ChartDataPoint("TODAY", contractQuickFacts.ContractCountToday));
                observableArrayList.Add(new ChartDataPoint("MTD", contractQuickFacts.ContractCountMTD));
                observableArrayList.Add(new ChartDataPoint("YTD", contractQuickFacts.ContractCountYTD));

                // Set up chart
                ColumnSeries columnSeries = new ColumnSeries();
                columnSeries.DataSource = observableArrayList;
                columnSeries.Color = ContextCompat.GetColor(_context, Resource.Color.color_blm_primaryAccent);
                columnSeries.DataMarker.ShowLabel = true;
                columnSeries.DataMarker.LabelStyle.TextColor = Color.White;
                // Labels sit in white at the bottom of each column, drawn over the accent-colored
                // bar.
                columnSeries.DataMarkerPosition = DataMarkerPosition.Bottom;
                columnSeries.DataMarker.LabelStyle.LabelFormat = "#,###,###";

                chart.Series.Add(columnSeries);

                // Set up layout
                chart.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

                return chart;
            }
        }
    }
}
