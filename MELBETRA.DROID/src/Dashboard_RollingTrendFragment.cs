/*
 * Loads the rolling trend and total spread data sets on a background task and shows them as up to
 * two cards in a RecyclerView; each card holds a nested list with a header row and a chart.
 * RollingTrendListAdapter reads the fragment's loading flag and both data fields directly and
 * derives its rows from them: one loading row, one no-results row, or one card per loaded table.
 * RefreshData is started by the first view creation or by a swipe-to-refresh. Its continuation
 * runs on the UI context and rebinds the list. Each card bind builds a new inner adapter and a new
 * chart from the current data.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Charts;
using Com.Syncfusion.Charts.Enums;
using Java.Lang;
using Java.Util;
using MELBETRA.PortableLibrary;
using System;
using System.Threading.Tasks;

namespace MELBETRA.DROID
{
    public class Dashboard_RollingTrendFragment : Android.Support.V4.App.Fragment
    {
        private RecyclerView _recyclerView;
        private RecyclerView.LayoutManager _layoutManager;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private RollingTrendListAdapter _adapter;

        /// <summary>
        /// Assigned only by RefreshData's background task and null until a load returns; a broker
        /// call that throws leaves its field as it was.
        /// </summary>
        private PortableLibrary.RollingTrend.NewDataSet _rollingTrend;
        private PortableLibrary.TotalSpread.NewDataSet _totalSpread;

        private View _rootView;
        /// <summary>
        /// True from the start of RefreshData until its continuation runs. While set, it blocks a
        /// second refresh and makes the list show only the loading row.
        /// </summary>
        private bool _isReloadingData;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _isReloadingData = false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Dashboard_WarrantyForeverFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _rootView = view;

            SetRecyclerView(view);
            SetSwipeRefreshLayout(view);

            // Loads only when neither set is present, so a view recreated on a fragment instance
            // that already holds data shows that data without a new request.
            if (_rollingTrend == null && _totalSpread == null)
                RefreshData();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Undoes the subscription made in SetSwipeRefreshLayout, which runs again for each new
            // view, so the discarded layout no longer calls into this fragment.
            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
        }

        #region Setup

        private void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _layoutManager = new LinearLayoutManager(Activity);
            // The adapter keeps this fragment so it can read the data fields and the loading flag
            // on every count and every bind.
            _adapter = new RollingTrendListAdapter(this, Activity);

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);

        }

        private void SetSwipeRefreshLayout(View view)
        {
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.accent);
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
        }

        #endregion

        #region Actions

        private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // A pull made while a load is running is ignored, and that load's continuation then
            // stops the spinner.
            if (!_isReloadingData)
                RefreshData();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the loading flag and rebinds the list before starting so ItemCount and
        /// GetItemViewType switch to the loading row at once.
        /// </summary>
        private void RefreshData()
        {
            _isReloadingData = true;
            _adapter.NotifyDataSetChanged();

            // Only the page the user is looking at updates the dashboard's bottom toolbar. The
            // host is found by its tag on the activity's manager and cast, so it must be a
            // Dashboard_ViewPagerFragment.
            if (UserVisibleHint)
                ((Dashboard_ViewPagerFragment)Activity.FragmentManager.FindFragmentByTag("DASHBOARD")).UpdateToolBarBottom(true);

            // Both requests run one after the other on a pool thread; if the first one throws, the
            // second is skipped.
            Task.Factory.StartNew(() =>
            {
                _rollingTrend = new DashboardBroker().GetRollingTrend();
                _totalSpread = new DashboardBroker().GetTotalSpread();
            }).ContinueWith(task =>
            {
                // The continuation runs whether or not the task faulted. The flag is cleared
                // before the IsAdded check so a fragment detached during the load can still
                // refresh later. The check itself keeps views and Activity from being touched once
                // the fragment is gone.
                _isReloadingData = false;
                if (!IsAdded)
                    return;
                // Stops the pull-to-refresh spinner whether the load came from a pull or from
                // OnViewCreated.
                _swipeRefreshLayout.Refreshing = false;

                if (UserVisibleHint)
                    ((Dashboard_ViewPagerFragment)Activity.FragmentManager.FindFragmentByTag("DASHBOARD")).UpdateToolBarBottom(false);

                // Only the first inner exception of the AggregateException is passed on. The list
                // is still rebound below, so it shows whatever the fields hold.
                if (task.Exception != null)
                    ExceptionHandler.HandleException(Activity, task.Exception.InnerException);

                // The count can change between one row (loading or no results) and two cards, so
                // the whole list is rebound.
                _adapter.NotifyDataSetChanged();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion

        #region ListAdapter

        /// <summary>
        /// Outer list adapter. Its rows depend only on the fragment's flag and data fields, so it
        /// shows new data only after the fragment calls NotifyDataSetChanged.
        /// </summary>
        public class RollingTrendListAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// View types returned by GetItemViewType and switched on in OnCreateViewHolder; any
            /// value not matched there falls through to the loading row.
            /// </summary>
            private const int VIEW_LOADING = 0;
            private const int VIEW_ROLLING_TREND = 1;
            private const int VIEW_TOTAL_SPREAD = 2;
            private const int VIEW_NO_RESULTS = 3;

            private Dashboard_RollingTrendFragment _fragment;
            private Context _context;

            public RollingTrendListAdapter(Dashboard_RollingTrendFragment fragment, Context context)
            {
                _fragment = fragment;
                _context = context;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Both card types inflate the same card layout. Only the holder type differs, and
                // OnBindViewHolder uses that type to pick the data set and the inner adapter.
                if (viewType == VIEW_ROLLING_TREND)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_RecyclerviewCard, parent, false);
                    return new Dashboard_RollingTrendListViewHolder(view);
                }
                else if (viewType == VIEW_TOTAL_SPREAD)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_RecyclerviewCard, parent, false);
                    return new Dashboard_TotalSpreadListViewHolder(view);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResults, parent, false);
                    // Status rows take half of the list's current height; for example, a 1200 px
                    // tall list gives a 600 px row.
                    view.LayoutParameters.Height = parent.Height / 2;
                    view.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.primary)));

                    return new General_NoResultsViewHolder(view);
                }
                else
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_Loading, parent, false);
                    view.LayoutParameters.Height = parent.Height / 2;
                    view.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.primary)));

                    return new General_LoadingViewHolder(view);
                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // The holder type is compared exactly, so loading and no-results holders match
                // neither branch and get no binding.
                if (holder.GetType() == typeof(Dashboard_RollingTrendListViewHolder))
                {
                    var viewHolder = holder as Dashboard_RollingTrendListViewHolder;

                    // A new layout manager and inner adapter are built on every bind from the
                    // fragment's current data, so a rebind after a refresh shows the new tables.
                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    viewHolder.recyclerView.SetLayoutManager(layoutManager);

                    RollingTrendAdapter rollingTrendAdapter = new RollingTrendAdapter(_context, _fragment._rollingTrend);
                    viewHolder.recyclerView.SetAdapter(rollingTrendAdapter);

                }
                else if (holder.GetType() == typeof(Dashboard_TotalSpreadListViewHolder))
                {
                    var viewHolder = holder as Dashboard_TotalSpreadListViewHolder;

                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    viewHolder.recyclerView.SetLayoutManager(layoutManager);

                    TotalSpreadAdapter totalSpreadAdapter = new TotalSpreadAdapter(_context, _fragment._totalSpread);
                    viewHolder.recyclerView.SetAdapter(totalSpreadAdapter);
                }

            }

            /// <summary>
            /// Reads the loaded data sets directly; one still null after a failed load counts as no
            /// table.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    var rollingTrend = _fragment._rollingTrend;
                    var totalSpread = _fragment._totalSpread;
                    var isReloadingData = _fragment._isReloadingData;
                    // Checked first, as in GetItemViewType, so a refresh collapses the list to the
                    // loading row even when old data is present. The two members must keep the
                    // same branch order.
                    if (isReloadingData == true)
                        // Loading
                        return 1;
                    else if (rollingTrend?.Table1 != null && totalSpread?.Table1 != null)
                        // Rolling Trend AND Total Spread
                        return 2;
                    else if (rollingTrend?.Table1 != null || totalSpread?.Table1 != null)
                        // Rolling Trend OR Total Spread
                        return 1;
                    else // No Results 
                        return 1;
                }
            }

            public override int GetItemViewType(int position)
            {
                // With neither table loaded and no load running, ItemCount gives one row, and
                // position 0 fails both data tests and lands on VIEW_NO_RESULTS.
                var rollingTrend = _fragment._rollingTrend;
                var totalSpread = _fragment._totalSpread;
                var isReloadingData = _fragment._isReloadingData;

                if (isReloadingData == true)
                    // Loading
                    return VIEW_LOADING;
                else if (position == 0 && rollingTrend?.Table1 != null)
                    // Rolling Trend
                    return VIEW_ROLLING_TREND;
                else if (totalSpread?.Table1 != null)
                    // Total Spread: position 1, or position 0 when there is no rolling trend
                    return VIEW_TOTAL_SPREAD;
                else
                    // No Results 
                    return VIEW_NO_RESULTS;
            }
        }

        /// <summary>
        /// Inner list for the rolling trend card: a header row at position 0 and one chart row at
        /// position 1, bound to the data set passed in at construction.
        /// </summary>
        public class RollingTrendAdapter : RecyclerView.Adapter
        {
            private const int VIEW_HEADER = 0;
            private const int VIEW_GRAPH = 1;

            private Context _context;
            private PortableLibrary.RollingTrend.NewDataSet _rollingTrend;

            public RollingTrendAdapter(Context context, PortableLibrary.RollingTrend.NewDataSet rollingTrend)
            {
                _context = context;
                _rollingTrend = rollingTrend;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                if (viewType == VIEW_HEADER)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_RecyclerviewHeader, parent, false);
                    return new Dashboard_HeaderViewHolder(view);
                }
                else
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_RecyclerviewGraph, parent, false);
                    return new Dashboard_GraphViewHolder(view);
                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Dashboard_HeaderViewHolder))
                {
                    var viewHolder = holder as Dashboard_HeaderViewHolder;
                    viewHolder.headerTitleTextView.Text = "13-MONTH ROLLING TREND";
                }
                else if (holder.GetType() == typeof(Dashboard_GraphViewHolder))
                {
                    var viewHolder = holder as Dashboard_GraphViewHolder;
                    // Clears any chart left from an earlier bind of this recycled holder before
                    // adding a newly built one.
                    viewHolder.graphFrameLayout.RemoveAllViews();
                    // Converts 400 dp to pixels for the screen density; at density 2.0, for
                    // example, the frame is 800 px tall.
                    viewHolder.graphFrameLayout.LayoutParameters.Height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 400, _context.Resources.DisplayMetrics);
                    viewHolder.graphFrameLayout.AddView(GetChartContent(_rollingTrend));
                }
            }

            public override int ItemCount
            {
                get
                {
                    return 2;
                }
            }

            public override int GetItemViewType(int position)
            {
                if (position == 0)
                    return VIEW_HEADER;
                else
                    return VIEW_GRAPH;
            }

            #region Methods

            /// <summary>
            /// Builds a new chart on each call, with month labels on a category axis and month
            /// totals as bars on a numeric axis that starts at zero.
            /// </summary>
            private View GetChartContent(PortableLibrary.RollingTrend.NewDataSet rollingTrend)
            {
                SfChart sfChart = new SfChart(_context);

                sfChart.Title.Text = "";
                sfChart.Title.TextSize = 15;
                sfChart.Title.TextAlignment = TextAlignment.TextStart;
                sfChart.SetBackgroundColor(Android.Graphics.Color.White);

                sfChart.Legend.Visibility = Visibility.Gone;
                sfChart.Legend.ToggleSeriesVisibility = true;

                CategoryAxis primaryAxis = new CategoryAxis();
                primaryAxis.LabelPlacement = LabelPlacement.BetweenTicks;
                primaryAxis.LabelStyle.TextSize = 7;

                NumericalAxis secondaryAxis = new NumericalAxis();
                secondaryAxis.Minimum = 0;
                secondaryAxis.RangePadding = NumericalPadding.Auto;
                secondaryAxis.LabelStyle.TextSize = 7;
                // Groups thousands in axis labels, so 1234567 shows as 1,234,567; the bar value
                // labels below use the same pattern.
                secondaryAxis.LabelStyle.LabelFormat = "#,###,###";

                ObservableArrayList data = new ObservableArrayList();
                if (rollingTrend.Table1 != null)
                {
                    // Rows are added from last to first, so the chart shows the table in reverse
                    // order: rows A, B, C are plotted as C, B, A.
                    for (int i = rollingTrend.Table1.Length - 1; i >= 0; i--)
                    {
                        data.Add(new ChartDataPoint(rollingTrend.Table1[i].AddMonthText, rollingTrend.Table1[i].MonthTotal));
                    }
                }

                BarSeries barSeries = new BarSeries();
                barSeries.DataSource = data;
                barSeries.Color = Android.Support.V4.Content.ContextCompat.GetColor(_context, Resource.Color.yellow1);
                barSeries.DataMarker.ShowLabel = true;
                barSeries.DataMarker.LabelStyle.TextColor = Color.White;
                barSeries.DataMarkerPosition = DataMarkerPosition.Bottom;
                barSeries.DataMarker.LabelStyle.LabelFormat = "#,###,###";

                sfChart.PrimaryAxis = primaryAxis;
                sfChart.SecondaryAxis = secondaryAxis;
                sfChart.Series.Add(barSeries);

                return sfChart;
            }

            #endregion
        }

        /// <summary>
        /// Same header-plus-chart shape as RollingTrendAdapter, but with a dated header and bars
        /// per product group.
        /// </summary>
        public class TotalSpreadAdapter : RecyclerView.Adapter
        {
            private const int VIEW_HEADER = 0;
            private const int VIEW_GRAPH = 1;

            private Context _context;
            private PortableLibrary.TotalSpread.NewDataSet _totalSpread;

            public TotalSpreadAdapter(Context context, PortableLibrary.TotalSpread.NewDataSet totalSpread)
            {
                _context = context;
                _totalSpread = totalSpread;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                if (viewType == VIEW_HEADER)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_RecyclerviewHeader, parent, false);
                    return new Dashboard_HeaderViewHolder(view);
                }
                else
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_RecyclerviewGraph, parent, false);
                    return new Dashboard_GraphViewHolder(view);
                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Dashboard_HeaderViewHolder))
                {
                    var viewHolder = holder as Dashboard_HeaderViewHolder;

                    // Uses the dashboard filter's report date when a filter is set, and otherwise
                    // today. The month name comes from a DateTime on the first of that month in a
                    // fixed year, formatted as the full name. For example, a March date on day 3
                    // gives its year followed by "Total Spread of Contracts through March 3rd".
                    viewHolder.headerTitleTextView.Text = User.Instance.DashboardFilter != null ? $"{User.Instance.DashboardFilter.ReportDate.Year} Total Spread of Contracts through {new DateTime(1990, General.ConvertStringToInt(User.Instance.DashboardFilter.ReportDate.Month.ToString()), 1).Date.ToString("MMMM")} {Ordinal(User.Instance.DashboardFilter.ReportDate.Day)}" : $"{DateTime.Now.Year} Total Spread of Contracts through {new DateTime(1990, General.ConvertStringToInt(DateTime.Now.Month.ToString()), 1).Date.ToString("MMMM")} {Ordinal(DateTime.Now.Day)}";
                    viewHolder.headerTitleTextView.TextSize = 12;
                }
                else if (holder.GetType() == typeof(Dashboard_GraphViewHolder))
                {
                    var viewHolder = holder as Dashboard_GraphViewHolder;
                    viewHolder.graphFrameLayout.RemoveAllViews();
                    viewHolder.graphFrameLayout.LayoutParameters.Height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 400, _context.Resources.DisplayMetrics);
                    viewHolder.graphFrameLayout.AddView(GetChartContent(_totalSpread));
                }
            }

            public override int ItemCount
            {
                get
                {
                    return 2;
                }
            }

            public override int GetItemViewType(int position)
            {
                if (position == 0)
                    return VIEW_HEADER;
                else
                    return VIEW_GRAPH;
            }

            #region Methods

            /// <summary>
            /// Appends an English ordinal suffix. The tens digit is taken separately so that 11, 12
            /// and 13 get "th": 12 has ones 2 but tens 1, giving "12th". By the same rule 22 gives
            /// "22nd", 103 gives "103rd" and 113 gives "113th".
            /// </summary>
            private string Ordinal(int number)
            {
                string suffix = string.Empty;
                int ones = number % 10;
                int tens = (int)System.Math.Floor((decimal)number / 10) % 10;
                if (tens == 1)
                {
                    suffix = "th";
                }
                else
                {
                    switch (ones)
                    {
                        case 1:
                            suffix = "st";
                            break;

                        case 2:
                            suffix = "nd";
                            break;

                        case 3:
                            suffix = "rd";
                            break;

                        default:
                            suffix = "th";
                            break;
                    }
                }
                return string.Format("{0}{1}", number, suffix);
            }

            private View GetChartContent(PortableLibrary.TotalSpread.NewDataSet totalSpread)
            {
                SfChart sfChart = new SfChart(_context);
                sfChart.Title.Text = "";
                sfChart.Title.TextSize = 15;
                sfChart.Title.TextAlignment = TextAlignment.TextStart;
                sfChart.SetBackgroundColor(Android.Graphics.Color.White);

                sfChart.Legend.Visibility = Visibility.Gone;
                sfChart.Legend.ToggleSeriesVisibility = true;

                CategoryAxis primaryAxis = new CategoryAxis();
                primaryAxis.LabelPlacement = LabelPlacement.BetweenTicks;
                primaryAxis.LabelStyle.TextSize = 7;

                NumericalAxis secondaryAxis = new NumericalAxis();
                secondaryAxis.Minimum = 0;
                secondaryAxis.RangePadding = NumericalPadding.Auto;
                secondaryAxis.LabelStyle.TextSize = 7;
                secondaryAxis.LabelStyle.LabelFormat = "#,###,###";

                ObservableArrayList data = new ObservableArrayList();
                if (totalSpread.Table1 != null)
                {
                    for (int i = totalSpread.Table1.Length - 1; i >= 0; i--)
                    {
                        // Product groups become the categories and subtotals the bar values, added
                        // last row first as in the rolling trend chart.
                        data.Add(new ChartDataPoint(totalSpread.Table1[i].ProductGroup, totalSpread.Table1[i].SubTotal));
                    }
                }

                // Unlike the rolling trend chart, this series sets no value labels.
                BarSeries barSeries = new BarSeries();
                barSeries.DataSource = data;
                barSeries.Color = Android.Support.V4.Content.ContextCompat.GetColor(_context, Resource.Color.yellow1);

                sfChart.PrimaryAxis = primaryAxis;
                sfChart.SecondaryAxis = secondaryAxis;
                sfChart.Series.Add(barSeries);

                return sfChart;
            }

            #endregion
        }

        #endregion
    }
}
