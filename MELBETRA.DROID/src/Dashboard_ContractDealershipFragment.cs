/*
 * Shows contract counts for one dealership as a single card and opens the product group details
 * when a period row is tapped. RefreshData loads a ContractQuickFacts object on a worker task
 * straight into _contractQuickFacts. On the UI thread it then sets the bottom label and rebinds
 * the outer list's only row. ContractsListAdapter turns the fragment's state into that row, which
 * is the card, a loading panel or a no-results panel, and each bind of the card builds a new
 * ContractQuickFactsListAdapter over the current data. The inner adapter shows a header, a column
 * chart and four clickable period rows, and it hands a tapped row's position through ItemClick to
 * ShowDetails, which starts Dashboard_ContractDealershipDetailsActivity for that period.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using System;
using System.Threading.Tasks;
using MELBETRA.PortableLibrary;
using Android.Content;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Graphics;
using Com.Syncfusion.Charts;
using Com.Syncfusion.Charts.Enums;
using Java.Util;

namespace MELBETRA.DROID
{
    public class Dashboard_ContractDealershipFragment : Fragment
    {
        #region Fields
            private RecyclerView _recyclerView;
            private RecyclerView.LayoutManager _layoutManager;
            private ContractsListAdapter _adapter;
            private SwipeRefreshLayout _swipeRefreshLayout;
            private Android.Support.V7.Widget.Toolbar _toolBarBottom;
            /// <summary>
            /// Null until the first successful load. A failed load keeps the previous value,
            /// because the worker assigns the field only when the broker call returns.
            /// </summary>
            private ContractQuickFacts _contractQuickFacts;
            /// <summary>
            /// Set while a load runs. It stops a pull from starting a second load, and it makes the
            /// outer adapter show the loading panel while no data exists.
            /// </summary>
            private bool _isReloadingData;
            private string _selectedDealership;
            private string _refreshedTimestamp;
        #endregion
        #region Base Overrides
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                _isReloadingData = false;
                // Passed on to the header row and, through the intent, to the details screen.
                _selectedDealership = Activity.Intent.GetStringExtra("SELECTED_DEALERSHIP");
                _refreshedTimestamp = "Updating...";
            }
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                return inflater.Inflate(Resource.Layout.Dashboard_ContractDealership, container, false);
            }
            public override void OnViewCreated(View view, Bundle savedInstanceState)
            {
                base.OnViewCreated(view, savedInstanceState);
                SetRecyclerView(view);
                SetSwipeRefreshLayout(view);
                SetToolBarBottom(view);
                // Loads only while there is no data; if this instance already holds data when its
                // view is recreated, that data is shown without a fetch.
                if (_contractQuickFacts == null)
                {
                    RefreshData();
                }
            }
            public override void OnDestroyView()
            {
                base.OnDestroyView();
                // Detaches from the layout being destroyed; SetSwipeRefreshLayout attaches again
                // when a new view is created.
                _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
            }
        #endregion
        #region Set Layout
            private void SetToolBarBottom(View view)
            {
                _toolBarBottom = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.toolbar_bottom);
                // Shows the stored label, so a new view starts with the last result or
                // "Updating...".
                _toolBarBottom.FindViewById<TextView>(Resource.Id.toolbarlayout_titletextview).Text = _refreshedTimestamp;
            }
        #endregion
        #region Set RecyclerView
            private void SetRecyclerView(View view)
            {
                _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
                _layoutManager = new LinearLayoutManager(Activity);
                _adapter = new ContractsListAdapter(this, Activity);
                _recyclerView.SetLayoutManager(_layoutManager);
                _recyclerView.SetAdapter(_adapter);
            }
        #endregion
        #region Set SwipeRefreshLayout
            private void SetSwipeRefreshLayout(View view)
            {
                _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
                _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.colorPrimary);
                _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
            }
            /// <summary>
            /// A pull while a load runs does nothing here, and the spinner is cleared when that
            /// load finishes.
            /// </summary>
            private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
            {
                if (!_isReloadingData)
                {
                    _refreshedTimestamp = "Updating...";
                    _toolBarBottom.FindViewById<TextView>(Resource.Id.toolbarlayout_titletextview).Text = _refreshedTimestamp;
                    RefreshData();
                }
            }
        #endregion
        #region Asynchronous Data Loading
            private void RefreshData()
            {
                // Set on the UI thread before the worker starts, so GetItemViewType reports
                // loading while there is no data yet.
                _isReloadingData = true;
                Task.Factory.StartNew(() =>
                {
                    // Runs on a worker thread and writes the field the adapters read, so a
                    // successful result appears once the continuation rebinds the row.
                    _contractQuickFacts = new DashboardBroker().GetContractQuickFacts(string.Empty, _selectedDealership);
                }).ContinueWith(task =>
                {
                    // Cleared before the IsAdded check, so a fragment detached mid-load does not
                    // block later pulls.
                    _isReloadingData = false;
                    // A detached fragment has no views to touch, so the result stays in the field
                    // and nothing is redrawn.
                    if (!IsAdded)
                    {
                        return;
                    }
                    _swipeRefreshLayout.Refreshing = false;
                    // A failed load tells the user and leaves the label as it was. A filter with
                    // KeepUpdated off shows the filter's fixed report date. Otherwise the label
                    // shows the local time of this load, for example
                    // "Updated:\nMar 05, 2018 - 2:07:09 PM".
                    if (task.Exception != null)
                    {
                        // The first inner exception of the task's AggregateException goes to
                        // ExceptionHandler together with the activity.
                        ExceptionHandler.HandleException(Activity, task.Exception.InnerException);
                    }
                    else if (User.Instance.DashboardFilter != null && !User.Instance.DashboardFilter.KeepUpdated)
                    {
                        _refreshedTimestamp = $"Updated Through:\n{User.Instance.DashboardFilter.ReportDate.ToString("MMM dd, yyyy")}";
                    }
                    else
                    {
                        _refreshedTimestamp = $"Updated:\n{DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt")}";
                    }
                    _toolBarBottom.FindViewById<TextView>(Resource.Id.toolbarlayout_titletextview).Text = _refreshedTimestamp;
                    // Marks the single outer row changed so it is bound again with the new state.
                    // That is the card with new counts, or the no-results panel when a first load
                    // failed.
                    _adapter.NotifyItemRangeChanged(0, 1);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        #endregion

        /// <summary>
        /// Always has exactly one row, whose kind follows the fragment's state. Data present shows
        /// the card, no data during a load shows the loading panel, and no data otherwise shows the
        /// no-results panel.
        /// </summary>
        public class ContractsListAdapter : RecyclerView.Adapter
        {
            private const int VIEW_LOADING = 0;
            private const int VIEW_CONTRACT_QUICK_FACTS = 1;
            private const int VIEW_NO_RESULTS = 2;

            private Dashboard_ContractDealershipFragment _fragment = null;
            private Context _context = null;

            public ContractsListAdapter(Dashboard_ContractDealershipFragment fragment, Context context) { _fragment = fragment; _context = context; }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                switch (viewType)
                {
                    case VIEW_CONTRACT_QUICK_FACTS:
                        View contractsListView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ContractQuickFactsList, parent, false);
                        return new Dashboard_ContractQuickFactsListViewHolder(contractsListView);
                    case VIEW_NO_RESULTS:
                        View noResultsView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResults, parent, false);
                        // Sized from the RecyclerView's height when the holder is created: half of
                        // it for no results and all of it for loading, with the same light
                        // background for both.
                        noResultsView.LayoutParameters.Height = parent.Height / 2;
                        noResultsView.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.colorWhiteSmoke)));
                        return new General_NoResultsViewHolder(noResultsView);
                    case VIEW_LOADING:
                    default:
                        View loadingView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_Loading, parent, false);
                        loadingView.LayoutParameters.Height = parent.Height;
                        loadingView.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.colorWhiteSmoke)));
                        return new General_LoadingViewHolder(loadingView);
                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Dashboard_ContractQuickFactsListViewHolder))
                {
                    Dashboard_ContractQuickFactsListViewHolder contractQuickFactsViewHolder = holder as Dashboard_ContractQuickFactsListViewHolder;
                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    contractQuickFactsViewHolder.recyclerView.SetLayoutManager(layoutManager);

                    // A new inner layout manager and adapter are made on every bind, so a rebind
                    // after a refresh shows the new counts. The inner adapter keeps the data
                    // object it was given at bind time.
                    ContractQuickFactsListAdapter contractQuickFactsListAdapter = new ContractQuickFactsListAdapter(_context, _fragment._contractQuickFacts, _fragment._selectedDealership);
                    // Taps on the period rows come back through OnItemClick to ShowDetails.
                    contractQuickFactsListAdapter.ItemClick += OnItemClick;
                    contractQuickFactsViewHolder.recyclerView.SetAdapter(contractQuickFactsListAdapter);
                }
            }

            /// <summary>
            /// Returns 1 in every branch; only GetItemViewType depends on the state.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    ContractQuickFacts contractQuickFacts = _fragment._contractQuickFacts;
                    bool isReloadingData = _fragment._isReloadingData;

                    if (contractQuickFacts != null)
                    {
                        return 1;
                    }
                    else if (isReloadingData)
                    {
                        return 1;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }

            public override int GetItemViewType(int position)
            {
                ContractQuickFacts contractQuickFacts = _fragment._contractQuickFacts;
                bool isReloadingData = _fragment._isReloadingData;

                // Data takes precedence over the reload flag, so during a pull with data shown the
                // old card stays until the new one is bound.
                if (contractQuickFacts != null)
                {
                    return VIEW_CONTRACT_QUICK_FACTS;
                }
                else if (isReloadingData)
                {
                    return VIEW_LOADING;
                }
                else 
                {
                    return VIEW_NO_RESULTS;
                }
            }

            public void OnItemClick(object sender, int position)
            {
                ShowDetails(position);
            }

            /// <summary>
            /// Positions follow the inner list: 0 is the header, 1 the chart, and 2 to 5 the Today,
            /// MTD, YTD and ITD rows. For example, a tap on position 3 sends "MTD" with
            /// ContractCountMTD. Any other position leaves the value at 0 and the label empty, and
            /// the details screen adds no rows for a value of 0.
            /// </summary>
            private void ShowDetails(int position)
            {
                Intent intent = new Intent();
                ContractQuickFacts contractQuickFacts = _fragment._contractQuickFacts;
                int selectedValue = 0;
                string selectedDetails = string.Empty;
                string selectedDealership = _fragment._selectedDealership;

                switch (position)
                {
                    case 2:
                        selectedDetails = "Today";
                        selectedValue = contractQuickFacts.ContractCountToday;
                        break;
                    case 3:
                        selectedDetails = "MTD";
                        selectedValue = contractQuickFacts.ContractCountMTD;
                        break;
                    case 4:
                        selectedDetails = "YTD";
                        selectedValue = contractQuickFacts.ContractCountYTD;
                        break;
                    case 5:
                        selectedDetails = "ITD";
                        selectedValue = contractQuickFacts.ContractCountITD;
                        break;
                }

                intent.SetClass(_context, typeof(Dashboard_ContractDealershipDetailsActivity));
                // The details screen reads these three extras by the same keys, and SELECTED_VALUE
                // decides whether it adds any rows.
                intent.PutExtra("SELECTED_VALUE", selectedValue);
                intent.PutExtra("SELECTED_DETAILS", selectedDetails);
                intent.PutExtra("SELECTED_DEALERSHIP", selectedDealership);

                _context.StartActivity(intent);
            }
        }

        /// <summary>
        /// Lays out six fixed rows over one ContractQuickFacts object: a header with the
        /// dealership, a chart, then four count rows. Only the count rows are clickable.
        /// </summary>
        public class ContractQuickFactsListAdapter : RecyclerView.Adapter
        {
            private const int VIEW_HEADER = 0;
            private const int VIEW_ITEM = 1;
            private const int VIEW_GRAPH = 2;

            private Context _context;
            private ContractQuickFacts _contractQuickFacts;
            private string _selectedDealership;

            /// <summary>
            /// Raised with the tapped row's position; ContractsListAdapter subscribes when it
            /// creates this adapter.
            /// </summary>
            public event EventHandler<int> ItemClick;

            public ContractQuickFactsListAdapter(Context context, ContractQuickFacts contractQuickFacts, string selectedDealership)
            {
                _context = context;
                _contractQuickFacts = contractQuickFacts;
                _selectedDealership = selectedDealership;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                switch (viewType)
                {
                    case VIEW_ITEM:
                        View contractQuickFactsView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ItemClickable, parent, false);
                        // The holder gets OnItemClick as its callback, which forwards to
                        // ItemClick.
                        return new Dashboard_ItemClickableViewHolder(contractQuickFactsView, OnItemClick);
                    case VIEW_HEADER:
                        View headerView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_Header, parent, false);
                        return new Dashboard_HeaderViewHolder(headerView);
                    case VIEW_GRAPH:
                    default:
                        View graphContainer = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_Graph, parent, false);
                        return new Dashboard_GraphViewHolder(graphContainer);
                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Dashboard_ItemClickableViewHolder))
                {
                    Dashboard_ItemClickableViewHolder contractQuickFactsViewHolder = holder as Dashboard_ItemClickableViewHolder;
                    // Positions 2 to 5 match the cases in ShowDetails, so reordering rows here
                    // changes what a tap opens. Counts use N0 grouping, for example 1234 as
                    // "1,234" under an en-US culture.
                    switch (position)
                    {
                        case 2:
                            contractQuickFactsViewHolder.titleTextView.Text = "TODAY";
                            contractQuickFactsViewHolder.detailTextView.Text = _contractQuickFacts.ContractCountToday.ToString("N0");
                            break;
                        case 3:
                            contractQuickFactsViewHolder.titleTextView.Text = "MTD";
                            contractQuickFactsViewHolder.detailTextView.Text = _contractQuickFacts.ContractCountMTD.ToString("N0");
                            break;
                        case 4:
                            contractQuickFactsViewHolder.titleTextView.Text = "YTD";
                            contractQuickFactsViewHolder.detailTextView.Text = _contractQuickFacts.ContractCountYTD.ToString("N0");
                            break;
                        case 5:
                            contractQuickFactsViewHolder.titleTextView.Text = "ITD";
                            contractQuickFactsViewHolder.detailTextView.Text = _contractQuickFacts.ContractCountITD.ToString("N0");
                            break;
                    }
                }
                else if (holder.GetType() == typeof(Dashboard_HeaderViewHolder))
                {
                    Dashboard_HeaderViewHolder contractQuickFactsViewHolder = holder as Dashboard_HeaderViewHolder;
                    contractQuickFactsViewHolder.headerTitleTextView.Text = _selectedDealership;
                }
                else if (holder.GetType() == typeof(Dashboard_GraphViewHolder))
                {
                    Dashboard_GraphViewHolder graphViewHolder = holder as Dashboard_GraphViewHolder;
                    // Holders are reused, so the previous chart is removed before a new one is
                    // built from the current data.
                    graphViewHolder.graphFrameLayout.RemoveAllViews();
                    graphViewHolder.graphFrameLayout.AddView(GetChartContent(_contractQuickFacts));
                }

            }

            /// <summary>
            /// Fixed at six, matching positions 0 to 5 in GetItemViewType and in the binding
            /// switch.
            /// </summary>
            public override int ItemCount { get { return 6; } }

            /// <summary>
            /// Position 0 is the header, 1 the chart, and every position from 2 up is a count row.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                if (position == 0)
                {
                    return VIEW_HEADER;
                }
                else if (position == 1)
                {
                    return VIEW_GRAPH;
                }
                else
                {
                    return VIEW_ITEM;
                }
            }

            /// <summary>
            /// Forwards to the event; ContractsListAdapter subscribes right after creating this
            /// adapter, before it is attached.
            /// </summary>
            void OnItemClick(int position)
            {
                ItemClick(this, position);
            }

            /// <summary>
            /// Builds a column chart with three bars, TODAY, MTD and YTD, and a value axis starting
            /// at 0. The ITD count appears in its row but is not charted, and each bar shows its
            /// value as a white label at its base, formatted with thousands separators.
            /// </summary>
            private View GetChartContent(ContractQuickFacts contractQuickFacts)
            {
                SfChart chart = new SfChart(_context);
                chart.Title.Text = "";
                chart.Title.TextSize = 15;
                chart.Title.TextAlignment = Android.Views.TextAlignment.TextStart;
                chart.SetBackgroundColor(Color.White);

                //Hide legend
                chart.Legend.Visibility = Com.Syncfusion.Charts.Enums.Visibility.Gone;
                chart.Legend.ToggleSeriesVisibility = true;

                //Initializing Primary Axis
                CategoryAxis primaryAxis = new CategoryAxis();
                // Category labels sit between tick marks, one under each bar.
                primaryAxis.LabelPlacement = LabelPlacement.BetweenTicks;
                chart.PrimaryAxis = primaryAxis;

                //Initializing Secondary Axis
                NumericalAxis secondaryAxis = new NumericalAxis();
                secondaryAxis.Minimum = 0;
                secondaryAxis.LabelStyle.LabelFormat = "#,###,###";
                secondaryAxis.RangePadding = NumericalPadding.Auto;
                chart.SecondaryAxis = secondaryAxis;

                //Data
                ObservableArrayList data = new ObservableArrayList();
                data.Add(new ChartDataPoint("TODAY", contractQuickFacts.ContractCountToday));
                data.Add(new ChartDataPoint("MTD", contractQuickFacts.ContractCountMTD));
                data.Add(new ChartDataPoint("YTD", contractQuickFacts.ContractCountYTD));

                //Initializing Column series
                ColumnSeries columnSeries = new ColumnSeries();
                columnSeries.DataSource = data;
                columnSeries.Color = ContextCompat.GetColor(_context, Resource.Color.colorAccent);
                columnSeries.DataMarker.ShowLabel = true;
                columnSeries.DataMarker.LabelStyle.TextColor = Android.Graphics.Color.White;
                columnSeries.DataMarkerPosition = DataMarkerPosition.Bottom;
                columnSeries.DataMarker.LabelStyle.LabelFormat = "#,###,###";
                chart.Series.Add(columnSeries);
                // The chart wraps its content inside the holder's frame layout.
                chart.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                return chart;
            }
        }
    }
}
