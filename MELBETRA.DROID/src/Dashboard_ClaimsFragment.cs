/*
 * Shows claim quick facts as a pull-to-refresh dashboard list. The fragment fetches a
 * ClaimQuickFacts object off the UI thread through DashboardBroker, stores it in _claimQuickFacts
 * and clears _isReloadingData when the fetch ends. ClaimsListAdapter reads both fields live from
 * the fragment: it shows one loading row or one no-results row while no data exist, and two
 * section rows once data exist. Each section row hosts a nested RecyclerView whose
 * ClaimQuickFactsListAdapter shows a header, a column chart and four period rows, either for claim
 * counts or for paid dollars, chosen by a string key. The views and adapter must be set up in
 * OnViewCreated before RefreshData runs, because the fetch continuation uses the swipe layout and
 * the adapter.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Support.V4.Widget;
using MELBETRA.PortableLibrary;
using Android.Graphics;
using System.Threading.Tasks;
using Com.Syncfusion.Charts;
using Com.Syncfusion.Charts.Enums;
using Java.Util;
using Android.Support.V4.Content;

namespace MELBETRA.DROID
{
    public class Dashboard_ClaimsFragment : Fragment
    {
        private RecyclerView _recyclerView;
        private RecyclerView.LayoutManager _layoutManager;
        private SwipeRefreshLayout _swipeRefreshLayout;
        /// <summary>
        /// Holds a reference to this fragment so it reads _claimQuickFacts and _isReloadingData at
        /// each layout pass rather than keeping copies.
        /// </summary>
        private ClaimsListAdapter _adapter;
        /// <summary>
        /// Stays null until a fetch succeeds and is never set back to null; a failed refresh leaves
        /// the earlier data in place.
        /// </summary>
        private ClaimQuickFacts _claimQuickFacts;

        private View _rootView;
        /// <summary>
        /// True from the start of RefreshData until its continuation runs. The adapter reads it to
        /// choose the loading row, and the swipe handler reads it to drop overlapping refreshes.
        /// </summary>
        private bool _isReloadingData;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _isReloadingData = false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment framework adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.Dashboard_MainSwipeRefreshListViewLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _rootView = view;

            SetRecyclerView(view);
            SetSwipeRefreshLayout(view);

            // Fetches only when no data are held yet. The fragment instance keeps _claimQuickFacts
            // when its view is rebuilt, so a rebuilt view rebinds the cached data without a new
            // request, while a view rebuilt after a failed fetch tries again.
            if (_claimQuickFacts == null)
            {
                RefreshData();
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // SetSwipeRefreshLayout subscribes on every new layout, so the old layout is
            // unsubscribed here to stop it calling back into this fragment.
            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
        }

        private void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            _layoutManager = new LinearLayoutManager(Activity);
            // The fragment itself is passed, not the data, so the adapter always sees the current
            // fetch state.
            _adapter = new ClaimsListAdapter(this, Activity);
            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
        }

        private void SetSwipeRefreshLayout(View view)
        {
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.SwipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.colorAccent);
            // The layout shows its own spinner when pulled; the fetch continuation turns it off by
            // setting Refreshing to false.
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
        }

        private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // A pull during a running fetch starts nothing, and the spinner stays until that
            // fetch's continuation clears it.
            if (!_isReloadingData)
            {
                RefreshData();
            }
        }

        private void RefreshData()
        {
            // When called from OnViewCreated this is set before the list's first layout pass, so
            // ItemCount returns 1 and GetItemViewType returns VIEW_LOADING, which gives the
            // loading row.
            _isReloadingData = true;
            // The toolbar call is made only while this page is the visible one, with true here and
            // false in the continuation, so it brackets the fetch.
            if (UserVisibleHint == true)
            {
                ((Dashboard_ViewPagerFragment)Activity.FragmentManager.FindFragmentByTag("DASHBOARD")).UpdateToolBarBottom(true);
            }

            // The fetch runs off the UI thread. The continuation is bound to the synchronization
            // context captured here, so it runs on the UI thread, where touching views, the
            // adapter and the data it reads is allowed. That holds only while RefreshData is
            // called from the UI thread.
            Task.Factory.StartNew(() =>
            {
                // Runs on a thread-pool thread. An exception thrown here is held in the task and
                // handled in the continuation, not thrown on the UI thread.
                return new PortableLibrary.DashboardBroker().GetClaimsQuickFacts();
            })
            .ContinueWith((task) =>
            {
                // Cleared before the IsAdded check, so a fragment detached during the fetch can
                // still start a new fetch later.
                _isReloadingData = false;
                // Once detached, the fragment has no Activity and its views are gone, so nothing
                // more is done. The result is dropped, which means _claimQuickFacts stays as it
                // was and the next OnViewCreated fetches again if it is null.
                if (!IsAdded)
                {
                    return;
                }
                _swipeRefreshLayout.Refreshing = false;
                if (UserVisibleHint == true)
                {
                    ((Dashboard_ViewPagerFragment)Activity.FragmentManager.FindFragmentByTag("DASHBOARD")).UpdateToolBarBottom(false);
                }
                // task.Exception is an AggregateException; its InnerException is the exception
                // thrown inside the fetch, and that is what gets reported.
                if (task.Exception == null)
                {
                    _claimQuickFacts = task.Result;
                }
                else
                {
                    ExceptionHandler.HandleException(Activity, task.Exception.InnerException);
                }
                // The row count can change between one and two, so the whole list is rebound.
                // Each rebind builds a new nested adapter from the current _claimQuickFacts.
                _adapter.NotifyDataSetChanged();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public class ClaimsListAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// View-type codes for the outer list. VIEW_LOADING is the fallback branch in
            /// OnCreateViewHolder.
            /// </summary>
            private const int VIEW_LOADING = 0;
            private const int VIEW_CLAIMS_APPROVED = 1;
            private const int VIEW_APPROVED_DOLLARS = 2;
            private const int VIEW_NO_RESULTS = 3;

            private Dashboard_ClaimsFragment _fragment;
            private Context _context;

            public ClaimsListAdapter(Dashboard_ClaimsFragment fragment, Context context)
            {
                _fragment = fragment;
                _context = context;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder;

                // Both section types use the same row layout and differ only in holder type, which
                // OnBindViewHolder uses to pick the key string.
                if (viewType == VIEW_CLAIMS_APPROVED)
                {
                    var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ClaimsListItem, parent, false);
                    viewHolder = new Dashboard_ClaimsApprovedListViewHolder(itemView);
                }
                else if (viewType == VIEW_APPROVED_DOLLARS)
                {
                    var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ClaimsListItem, parent, false);
                    viewHolder = new Dashboard_ApprovedDollarsListViewHolder(itemView);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResultsListItem, parent, false);
                    // Placeholder rows take half the list's current height, for example 600 px in
                    // a 1200 px list.
                    itemView.LayoutParameters.Height = parent.Height / 2;
                    itemView.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.background)));
                    viewHolder = new General_NoResultsViewHolder(itemView);
                }
                else
                {
                    var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_LoadingListItem, parent, false);
                    itemView.LayoutParameters.Height = parent.Height / 2;
                    itemView.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.background)));
                    viewHolder = new General_LoadingViewHolder(itemView);
                }

                return viewHolder;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // The check compares exact types. The loading and no-results holders match neither
                // branch and get no binding.
                if (holder.GetType() == typeof(Dashboard_ClaimsApprovedListViewHolder))
                {
                    var claimsApprovedHolder = holder as Dashboard_ClaimsApprovedListViewHolder;
                    // Each bind creates a new layout manager and nested adapter. The nested
                    // adapter captures _claimQuickFacts as it is at bind time, which is why the
                    // fragment rebinds the whole list after each fetch.
                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    claimsApprovedHolder.recyclerView.SetLayoutManager(layoutManager);
                    var listAdapter = new ClaimQuickFactsListAdapter(_context, _fragment._claimQuickFacts, "CLAIMS PAID");
                    claimsApprovedHolder.recyclerView.SetAdapter(listAdapter);
                }
                else if (holder.GetType() == typeof(Dashboard_ApprovedDollarsListViewHolder))
                {
                    var approvedDollarsHolder = holder as Dashboard_ApprovedDollarsListViewHolder;
                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    approvedDollarsHolder.recyclerView.SetLayoutManager(layoutManager);
                    var listAdapter = new ClaimQuickFactsListAdapter(_context, _fragment._claimQuickFacts, "PAID DOLLARS");
                    approvedDollarsHolder.recyclerView.SetAdapter(listAdapter);
                }
            }

            /// <summary>
            /// Having data takes priority over the loading flag, so during a pull refresh with
            /// earlier data the two section rows stay visible instead of a loading row.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    var claimQuickFacts = _fragment._claimQuickFacts;
                    var isLoading = _fragment._isReloadingData;
                    if (claimQuickFacts != null)
                    {
                        return 2;
                    }
                    else if (isLoading)
                    {
                        return 1; // Loading
                    }
                    else
                    {
                        return 1; // No results
                    }
                }
            }

            /// <summary>
            /// Must agree with ItemCount: position 0 is the claim-count section and position 1 the
            /// dollar section, and these appear only when data exist. Otherwise the single row is
            /// the loading or no-results row.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                var claimQuickFacts = _fragment._claimQuickFacts;
                var isLoading = _fragment._isReloadingData;
                if (claimQuickFacts != null)
                {
                    if (position == 0)
                    {
                        return VIEW_CLAIMS_APPROVED;
                    }
                    else
                    {
                        return VIEW_APPROVED_DOLLARS;
                    }
                }
                else if (isLoading)
                {
                    return VIEW_LOADING;
                }
                else
                {
                    return VIEW_NO_RESULTS;
                }
            }
        }

        /// <summary>
        /// Always shows six rows: position 0 is the header, position 1 the chart, and positions 2
        /// to 5 are TODAY, MTD, YTD and ITD. It is only built for section rows, which exist only
        /// when the quick facts are non-null.
        /// </summary>
        public class ClaimQuickFactsListAdapter : RecyclerView.Adapter
        {
            private const int VIEW_HEADER = 0;
            private const int VIEW_ITEM = 1;
            private const int VIEW_GRAPH = 2;

            private Context _context;
            private ClaimQuickFacts _claimQuickFacts;
            /// <summary>
            /// Serves both as the header text and as the key for choosing count or dollar fields.
            /// Only "CLAIMS PAID" and "PAID DOLLARS" fill the rows and chart; any other value
            /// leaves the period rows unset and the chart empty.
            /// </summary>
            private string _itemType;

            public ClaimQuickFactsListAdapter(Context context, ClaimQuickFacts claimQuickFacts, string itemType)
            {
                _context = context;
                _claimQuickFacts = claimQuickFacts;
                _itemType = itemType;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder;

                if (viewType == VIEW_ITEM)
                {
                    var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ListItem, parent, false);
                    viewHolder = new Dashboard_ItemViewHolder(itemView);
                }
                else if (viewType == VIEW_HEADER)
                {
                    var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_HeaderListItem, parent, false);
                    viewHolder = new Dashboard_HeaderViewHolder(itemView);
                }
                else
                {
                    var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ChartListItem, parent, false);
                    viewHolder = new Dashboard_GraphViewHolder(itemView);
                }

                return viewHolder;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Dashboard_ItemViewHolder))
                {
                    var itemHolder = holder as Dashboard_ItemViewHolder;

                    // Position selects the period. For example, position 4 with "PAID DOLLARS"
                    // shows "YTD" and ClaimDollarsYTD in currency format.
                    switch (_itemType)
                    {
                        case "CLAIMS PAID":
                            switch (position)
                            {
                                case 2:
                                    itemHolder.titleTextView.Text = "TODAY";
                                    // "N0" gives group separators and no decimals, for example
                                    // 12345 shows as "12,345" under an en-US culture.
                                    itemHolder.detailTextView.Text = _claimQuickFacts.ClaimCountToday.ToString("N0");
                                    break;
                                case 3:
                                    itemHolder.titleTextView.Text = "MTD";
                                    itemHolder.detailTextView.Text = _claimQuickFacts.ClaimCountMTD.ToString("N0");
                                    break;
                                case 4:
                                    itemHolder.titleTextView.Text = "YTD";
                                    itemHolder.detailTextView.Text = _claimQuickFacts.ClaimCountYTD.ToString("N0");
                                    break;
                                case 5:
                                    itemHolder.titleTextView.Text = "ITD";
                                    itemHolder.detailTextView.Text = _claimQuickFacts.ClaimCountITD.ToString("N0");
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case "PAID DOLLARS":
                            switch (position)
                            {
                                case 2:
                                    itemHolder.titleTextView.Text = "TODAY";
                                    // "C" formats as currency using the current culture's symbol
                                    // and decimal places.
                                    itemHolder.detailTextView.Text = _claimQuickFacts.ClaimDollarsToday.ToString("C");
                                    break;
                                case 3:
                                    itemHolder.titleTextView.Text = "MTD";
                                    itemHolder.detailTextView.Text = _claimQuickFacts.ClaimDollarsMTD.ToString("C");
                                    break;
                                case 4:
                                    itemHolder.titleTextView.Text = "YTD";
                                    itemHolder.detailTextView.Text = _claimQuickFacts.ClaimDollarsYTD.ToString("C");
                                    break;
                                case 5:
                                    itemHolder.titleTextView.Text = "ITD";
                                    itemHolder.detailTextView.Text = _claimQuickFacts.ClaimDollarsITD.ToString("C");
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (holder.GetType() == typeof(Dashboard_HeaderViewHolder))
                {
                    var headerHolder = holder as Dashboard_HeaderViewHolder;

                    // The header shows the key string itself, such as "CLAIMS PAID".
                    headerHolder.headerTitleTextView.Text = _itemType;
                }
                else if (holder.GetType() == typeof(Dashboard_GraphViewHolder))
                {
                    var graphListHolder = holder as Dashboard_GraphViewHolder;

                    // A recycled chart row may still hold an earlier chart, so it is emptied
                    // before the new chart is added; otherwise charts would stack up.
                    graphListHolder.graphFrameLayout.RemoveAllViews();
                    graphListHolder.graphFrameLayout.AddView(GetChartContent(_claimQuickFacts));
                }
            }

            /// <summary>
            /// Fixed at six whatever the data, to match the positions used in GetItemViewType and
            /// OnBindViewHolder.
            /// </summary>
            public override int ItemCount { get { return 6; } }

            public override int GetItemViewType(int position)
            {
                if (position == 0)
                {
                    return VIEW_HEADER;
                }
                else
                {
                    if (position == 1)
                    {
                        return VIEW_GRAPH;
                    }
                    else
                    {
                        return VIEW_ITEM;
                    }
                }
            }

            /// <summary>
            /// Builds a new chart on every bind. It plots only TODAY, MTD and YTD, while the list
            /// rows also show ITD.
            /// </summary>
            private View GetChartContent(ClaimQuickFacts claimQuickFacts)
            {
                SfChart chart = new SfChart(_context);
                chart.Title.Text = "";
                chart.Title.TextSize = 15;
                chart.Title.TextAlignment = global::Android.Views.TextAlignment.TextStart;
                chart.SetBackgroundColor(Color.White);
                chart.Legend.Visibility = Visibility.Gone;
                chart.Legend.ToggleSeriesVisibility = true;

                var primaryAxis = new CategoryAxis();
                primaryAxis.LabelPlacement = LabelPlacement.BetweenTicks;

                var secondaryAxis = new NumericalAxis();
                // Anchoring the value axis at zero makes bar heights proportional to the values.
                secondaryAxis.Minimum = 0;
                secondaryAxis.RangePadding = NumericalPadding.Auto;

                var observableArrayList = new ObservableArrayList();
                var series = new ColumnSeries();
                series.DataMarker.ShowLabel = true;
                series.DataMarker.LabelStyle.TextColor = Color.White;
                // Data labels sit at the bottom of each column in white, drawn over the column
                // colour.
                series.DataMarkerPosition = DataMarkerPosition.Bottom;
                series.Color = ContextCompat.GetColor(_context, Resource.Color.colorBarChartColumnSeries);
                switch (_itemType)
                {
                    case "CLAIMS PAID":
                        secondaryAxis.LabelStyle.LabelFormat = "#,###,###";
                        series.DataMarker.LabelStyle.LabelFormat = "#,###,###";
                        observableArrayList.Add(new ChartDataPoint("TODAY", claimQuickFacts.ClaimCountToday));
                        observableArrayList.Add(new ChartDataPoint("MTD", claimQuickFacts.ClaimCountMTD));
                        observableArrayList.Add(new ChartDataPoint("YTD", claimQuickFacts.ClaimCountYTD));
                        break;
                    case "PAID DOLLARS":
                        secondaryAxis.LabelStyle.LabelFormat = "$#,###,###.00";
                        series.DataMarker.LabelStyle.LabelFormat = "$#,###,###.00";
                        // Dollar values are cast to float for the chart point. A float holds about
                        // seven significant digits, so large amounts can be rounded in the chart,
                        // while the list rows format the original values.
                        observableArrayList.Add(new ChartDataPoint("TODAY", (float)claimQuickFacts.ClaimDollarsToday));
                        observableArrayList.Add(new ChartDataPoint("MTD", (float)claimQuickFacts.ClaimDollarsMTD));
                        observableArrayList.Add(new ChartDataPoint("YTD", (float)claimQuickFacts.ClaimDollarsYTD));
                        break;
                    default:
                        break;
                }
                // The data source is assigned after the switch, so an unrecognised key gives a
                // chart with an empty series.
                series.DataSource = observableArrayList;
                chart.PrimaryAxis = primaryAxis;
                chart.SecondaryAxis = secondaryAxis;
                chart.Series.Add(series);

                return chart;
            }
        }
    }
}
