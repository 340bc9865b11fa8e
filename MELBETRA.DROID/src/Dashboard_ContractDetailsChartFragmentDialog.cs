/*
 * Shows a dialog with two tabs, stores and product groups, each drawing a top-five breakdown for
 * selectedDetails as a pie chart. OnViewCreated wires the views and starts RefreshData, which
 * fetches rows through DashboardBroker on a background task and then, back on the UI thread,
 * updates the bottom toolbar label and has the outer adapter rebind. The outer adapter reads the
 * fragment's _tableData and _isReloadingData directly to choose one row: loading, no results, or a
 * nested adapter that draws a header and the chart. Tab switches and pull-to-refresh share the
 * _isReloadingData flag, so a new load starts only when none is running, and a tab chosen mid-load
 * is loaded when the running load ends.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using System.Threading.Tasks;
using System.Collections.Generic;
using MELBETRA.PortableLibrary;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Com.Syncfusion.Charts;
using Com.Syncfusion.Charts.Enums;

namespace MELBETRA.DROID
{
    public class Dashboard_ContractDetailsChartFragmentDialog : DialogFragment
    {
        Android.Support.V7.Widget.Toolbar _toolBar;
        Android.Support.V7.Widget.Toolbar _toolBarBottom;
        RecyclerView _recyclerView;
        RecyclerView.LayoutManager _layoutManager;
        ContractDetailsChartListAdapter _adapter;
        SwipeRefreshLayout _swipeRefreshLayout;
        TabLayout _tabLayout;

        /// <summary>
        /// Rows of the current tab, each a dictionary with "label" and "value" keys; null until the
        /// first OnViewCreated, after which the adapter relies on it being non-null.
        /// </summary>
        List<Dictionary<string, string>> _tableData;
        /// <summary>
        /// True from the start of a load until its continuation runs; the adapter shows the loading
        /// row while it is set and the list is empty, and the refresh and tab handlers start no
        /// load while it is set.
        /// </summary>
        bool _isReloadingData;
        /// <summary>
        /// The two values selectedTab can hold for a load to run; they also appear in the chart
        /// header, as in "Top 5 Stores ...".
        /// </summary>
        const string LOAD_STORES = "Stores";
        const string LOAD_PRODUCT_GROUPS = "Product Groups";
        /// <summary>
        /// Set by the caller before the view is created: selectedTab picks the initial tab and the
        /// broker call, and selectedDetails is passed to the broker and appended to the header.
        /// With any other selectedTab value RefreshData fetches nothing, so the no-results row
        /// shows.
        /// </summary>
        public string selectedTab, selectedDetails;

        /// <summary>
        /// Text of the bottom toolbar label, kept in a field so a recreated view shows the last
        /// value instead of resetting it.
        /// </summary>
        string _refreshedTimestamp;

        #region Life Cycle
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _isReloadingData = false;
            // Matches the first load that OnViewCreated starts, so the label reads as in progress
            // until that load ends.
            _refreshedTimestamp = "Updating...";
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Dashboard_ContractDetailsChartFragmentDialog, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // SET VIEWS.
            SetToolbar(view);
            SetToolBarBottom(view);
            SetTabLayout(view);
            SetRecyclerView(view);
            SetSwipeRefreshLayout(view);

            // REFRESH DATA.
            if (_tableData == null)
            {
                _tableData = new List<Dictionary<string, string>>();
                RefreshData();
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Removes the handlers the setup methods attached, so the old tab layout and refresh
            // layout stop calling into this fragment once its view is gone.
            _tabLayout.TabSelected -= TabLayout_TabSelected;
            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
        }
        #endregion



        #region Setup Functions
        void SetToolbar(View view)
        {
            _toolBar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.contractdetailschartfragment_toolBar);
            _toolBar.SetNavigationIcon(Resource.Drawable.green_arrow_left);
            _toolBar.SetNavigationOnClickListener(new ToolBarNavigationClickListener(this));
            _toolBar.Title = "";
        }

        void SetToolBarBottom(View view)
        {
            _toolBarBottom = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.contractdetailschartfragment_toolBarBottom);
            // Shows whatever label the last refresh left, or "Updating..." before the first one
            // finishes.
            _toolBarBottom.FindViewById<TextView>(Resource.Id.general_toolBarBottom_title_textView).Text = _refreshedTimestamp;
        }

        void SetTabLayout(View view)
        {
            _tabLayout = view.FindViewById<TabLayout>(Resource.Id.contractdetailschartfragment_tabLayout);

            if (_tabLayout != null)
            {
                _tabLayout.RemoveAllTabs();
                _tabLayout.AddTab(_tabLayout.NewTab().SetText("STORES"));
                _tabLayout.AddTab(_tabLayout.NewTab().SetText("PRODUCTS"));

                // The preselection happens before the handler below is attached, so it does not
                // fire TabLayout_TabSelected and start a second load on top of the one
                // OnViewCreated starts. Index 0 maps to LOAD_STORES and 1 to LOAD_PRODUCT_GROUPS,
                // the same mapping TabLayout_TabSelected uses.
                switch (selectedTab)
                {
                    case LOAD_STORES:
                        _tabLayout.GetTabAt(0).Select();
                        break;
                    case LOAD_PRODUCT_GROUPS:
                        _tabLayout.GetTabAt(1).Select();
                        break;
                }

                _tabLayout.TabSelected += TabLayout_TabSelected;
            }
        }

        void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.contractdetailschartfragment_recyclerView);
            _layoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);

            // The adapter holds this fragment and reads its fields on each query, so it keeps no
            // copy of the rows and only needs notifying after they change.
            _adapter = new ContractDetailsChartListAdapter(Activity, this);
            _recyclerView.SetAdapter(_adapter);
        }

        void SetSwipeRefreshLayout(View view)
        {
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.contractdetailschartfragment_swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.green);
            // Pull-to-refresh; the spinner is turned off in RefreshData's continuation.
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
        }

        /// <summary>
        /// Sets the loading flag, runs the broker call for the tab current at the start on a
        /// thread-pool task, then continues on the synchronization context of the calling thread,
        /// which has to be the UI thread because the continuation touches views.
        /// </summary>
        void RefreshData()
        {
            _isReloadingData = true;
            // The tab is captured so the continuation can tell whether the user switched tabs
            // during the load. Example: a load starts for "Stores", the user taps PRODUCTS and
            // selectedTab becomes "Product Groups"; the continuation sees the mismatch, discards
            // the store rows and starts a product-group load.
            var tab = selectedTab;
            Task.Factory
                .StartNew(() =>
                {
                    if (tab == LOAD_STORES)
                    {
                        // Replaces the list rather than filling it, so the adapter shows the new
                        // rows only after it is notified; if the broker throws, _tableData keeps
                        // its previous list.
                        _tableData = GetTopDealers();
                    }
                    else if (tab == LOAD_PRODUCT_GROUPS)
                    {
                        _tableData = GetTopProductGroups();
                    }
                })
                .ContinueWith(task =>
                {
                    // Runs even if the fetch threw, so the spinner always stops.
                    _isReloadingData = false;
                    // If the dialog was dismissed during the load, no view is touched; the fetched
                    // rows stay in _tableData.
                    if (!IsAdded)
                    {
                        return;
                    }
                    // Stops the spinner after every finished load, including loads started by a
                    // tab switch or by the first view.
                    _swipeRefreshLayout.Refreshing = false;

                    // The rows of a tab the user left during the load are dropped, and the chosen
                    // tab is loaded.
                    if (tab != selectedTab)
                    {
                        _tableData.Clear();
                        // RefreshData sets the loading flag again before the adapter is notified,
                        // so the emptied list shows as the loading row rather than as no results.
                        RefreshData();
                        _adapter.NotifyDataSetChanged();
                        return;
                    }

                    // A failed load tells the user and leaves the label as it was. With a fixed
                    // report date, that date is shown. Otherwise the time of this refresh is
                    // shown, for example "Updated:\nMar 05, 2024 - 3:07:09 PM".
                    if (task.Exception != null)
                    {
                        // The task's exception is an AggregateException, so the broker's own
                        // exception is taken from InnerException.
                        ExceptionHandler.HandleException(Activity, task.Exception.InnerException);
                    }
                    else if (User.Instance.DashboardFilter != null && !User.Instance.DashboardFilter.KeepUpdated)
                    {
                        _refreshedTimestamp = "Updated Through:\n" + User.Instance.DashboardFilter.ReportDate.ToString("MMM dd, yyyy");
                    }
                    else
                    {
                        _refreshedTimestamp = "Updated:\n" + DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt");
                    }

                    _toolBarBottom.FindViewById<TextView>(Resource.Id.general_toolBarBottom_title_textView).Text = _refreshedTimestamp;
                    // Rebinding makes the outer adapter recompute its row type from the new rows
                    // and, for the chart row, build a new inner adapter over the new list.
                    _adapter.NotifyItemRangeChanged(0, 2);
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Runs on the worker thread. Maps each Table1 row of the broker result to a label/value
        /// pair in the broker's order; a null Table1 gives an empty list and so the no-results row.
        /// Each value is the SubTotal's string form and is parsed back to an int when charted.
        /// </summary>
        List<Dictionary<string, string>> GetTopProductGroups()
        {
            var chartData = new List<Dictionary<string, string>>();
            var dataSet = new DashboardBroker().GetTopProductGroups(selectedDetails);

            if (dataSet.Table1 != null)
            {
                for (int i = 0; i < dataSet.Table1.Length; i++)
                {
                    chartData.Add(
                        new Dictionary<string, string>
                        {
                                { "label", dataSet.Table1[i].ProductGroup },
                                { "value", dataSet.Table1[i].SubTotal.ToString() }
                        }
                    );
                }
            }

            return chartData;
        }

        /// <summary>
        /// Same mapping as GetTopProductGroups, with the store name as the label.
        /// </summary>
        List<Dictionary<string, string>> GetTopDealers()
        {
            var chartData = new List<Dictionary<string, string>>();
            var dataSet = new DashboardBroker().GetTopDealers(selectedDetails);

            if (dataSet.Table1 != null)
            {
                for (int i = 0; i < dataSet.Table1.Length; i++)
                {
                    chartData.Add(
                        new Dictionary<string, string>
                        {
                                { "label", dataSet.Table1[i].StoreName },
                                { "value", dataSet.Table1[i].SubTotal.ToString() }
                        }
                    );
                }
            }

            return chartData;
        }
        #endregion



        #region Events
        void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // During a load the gesture is ignored, and the spinner stays on until the running
            // load's continuation turns it off.
            if (!_isReloadingData)
            {
                _refreshedTimestamp = "Updating...";
                _toolBarBottom.FindViewById<TextView>(Resource.Id.general_toolBarBottom_title_textView).Text = _refreshedTimestamp;
                RefreshData();
            }
        }

        void TabLayout_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            var currentTab = string.Empty;

            // Positions other than 0 and 1 leave currentTab empty, and the tap is ignored.
            switch (e.Tab.Position)
            {
                case 0:
                    currentTab = LOAD_STORES;
                    break;
                case 1:
                    currentTab = LOAD_PRODUCT_GROUPS;
                    break;
            }

            // The tab is recorded even during a load, but no new load starts. The running load
            // drops its data when it ends and loads this tab.
            if (currentTab != string.Empty && selectedTab != currentTab)
            {
                selectedTab = currentTab;
                if (!_isReloadingData)
                {
                    // Clearing the rows and setting the flag before NotifyDataSetChanged makes the
                    // adapter show the loading row at once instead of the old tab's chart.
                    _tableData.Clear();
                    _isReloadingData = true;
                    _refreshedTimestamp = "Updating...";
                    _toolBarBottom.FindViewById<TextView>(Resource.Id.general_toolBarBottom_title_textView).Text = _refreshedTimestamp;

                    _adapter.NotifyDataSetChanged();
                    RefreshData();
                }
            }
        }
        #endregion



        #region RecyclerView Adapters
        /// <summary>
        /// Always reports a single row whose type follows the fragment's state: the chart when rows
        /// exist, the loading row while a load runs with no rows, and otherwise the no-results row.
        /// </summary>
        public class ContractDetailsChartListAdapter : RecyclerView.Adapter
        {
            const int VIEW_LOADING = 0;
            const int VIEW_TOP_FIVE = 1;
            const int VIEW_NO_RESULTS = 2;
            Dashboard_ContractDetailsChartFragmentDialog _fragment;
            Context _context;

            public ContractDetailsChartListAdapter(Context context, Dashboard_ContractDetailsChartFragmentDialog fragment)
            {
                _fragment = fragment;
                _context = context;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder vh;

                if (viewType == VIEW_TOP_FIVE)
                {
                    var recyclerViewItem = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_TopFiveTableViewHolder, parent, false);
                    vh = new Dashboard_TopFiveListViewHolder(recyclerViewItem);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    var recyclerViewItem = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResultsViewHolder, parent, false);
                    // Placeholder rows take half the list's current height, so a list 1200 px tall
                    // gives a 600 px row.
                    recyclerViewItem.LayoutParameters.Height = (parent.Height / 2);
                    recyclerViewItem.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.grayWhite)));
                    vh = new General_NoResultsViewHolder(recyclerViewItem);
                }
                else
                {
                    // Any other view type, which here is VIEW_LOADING, gets the loading
                    // placeholder.
                    var recyclerViewItem = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_LoadingViewHolder, parent, false);
                    recyclerViewItem.LayoutParameters.Height = (parent.Height / 2);
                    recyclerViewItem.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.grayWhite)));
                    vh = new General_LoadingViewHolder(recyclerViewItem);
                }
                return vh;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Dashboard_TopFiveListViewHolder))
                {
                    var vh = holder as Dashboard_TopFiveListViewHolder;

                    // Each bind creates a new inner adapter over the fragment's current list and
                    // tab strings, which is how a rebind picks up new data; the placeholder rows
                    // need no binding.
                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    vh.recyclerView.SetLayoutManager(layoutManager);

                    var topFiveAdapter = new TopFiveChartListAdapter(_context, _fragment._tableData, _fragment.selectedTab, _fragment.selectedDetails);
                    vh.recyclerView.SetAdapter(topFiveAdapter);
                }
            }

            public override int ItemCount
            {
                get
                {
                    var tableData = _fragment._tableData;
                    var isReloadingData = _fragment._isReloadingData;

                    if (tableData.Count > 0)
                    {
                        return 1;
                    }
                    else
                    {
                        if (isReloadingData)
                        {
                            return 1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                }
            }

            /// <summary>
            /// The same state test as ItemCount; position is not consulted because there is only
            /// one row.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                var tableData = _fragment._tableData;
                var isReloadingData = _fragment._isReloadingData;

                if (tableData.Count > 0)
                {
                    return VIEW_TOP_FIVE;
                }
                else
                {
                    if (isReloadingData)
                    {
                        return VIEW_LOADING;
                    }
                    else
                    {
                        return VIEW_NO_RESULTS;
                    }
                }
            }
        }

        /// <summary>
        /// Lists two fixed rows, the header at position 0 and the pie chart at position 1. It keeps
        /// the list reference it was given, so it shows a new load's rows only after the outer
        /// adapter rebinds and builds a fresh one.
        /// </summary>
        public class TopFiveChartListAdapter : RecyclerView.Adapter
        {
            Context _context;
            List<Dictionary<string, string>> _tableData;
            string _selectedTab, _selectedDetails;
            const int VIEW_HEADER = 0;
            const int VIEW_GRAPH = 1;

            public TopFiveChartListAdapter(Context context, List<Dictionary<string, string>> tableData, string selectedTab, string selectedDetails)
            {
                _context = context;
                _tableData = tableData;
                _selectedTab = selectedTab;
                _selectedDetails = selectedDetails;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder vh;

                if (viewType == VIEW_HEADER)
                {
                    var recyclerViewItem = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_HeaderTableViewHolder, parent, false);
                    vh = new Dashboard_HeaderViewHolder(recyclerViewItem);
                }
                else
                {
                    var recyclerViewItem = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_GraphTableViewHolder, parent, false);
                    vh = new Dashboard_GraphViewHolder(recyclerViewItem);
                }
                return vh;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Dashboard_HeaderViewHolder))
                {
                    var vh = holder as Dashboard_HeaderViewHolder;
                    // For example, tab "Stores" and details "North" give "Top 5 Stores North".
                    vh.headerTitleTextView.Text = string.Format("Top 5 {0} {1}", _selectedTab, _selectedDetails);
                }
                else if (holder.GetType() == typeof(Dashboard_GraphViewHolder))
                {
                    var vh = holder as Dashboard_GraphViewHolder;
                    // The frame is cleared first so a rebound holder does not stack a second chart
                    // over the old one; the fixed 400 dp height becomes 800 px at a display
                    // density of 2.0.
                    vh.graphFrameLayout.RemoveAllViews();
                    vh.graphFrameLayout.LayoutParameters.Height = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 400, _context.Resources.DisplayMetrics);
                    vh.graphFrameLayout.AddView(GetChartContent(_tableData));
                }
            }

            public override int ItemCount
            {
                get { return 2; }
            }

            public override int GetItemViewType(int position)
            {
                // VIEW_HEADER is 0, so only the first position is the header and every later one
                // is the graph.
                if (position == VIEW_HEADER)
                {
                    return VIEW_HEADER;
                }
                else
                {
                    return VIEW_GRAPH;
                }
            }

            /// <summary>
            /// Builds a new chart on every bind of the graph row, with one pie slice per row of
            /// tableData.
            /// </summary>
            View GetChartContent(List<Dictionary<string, string>> tableData)
            {
                var sfChart = new SfChart(_context);

                sfChart.Title.Text = string.Empty;
                sfChart.Title.TextSize = 15F;
                sfChart.Title.TextAlignment = Android.Views.TextAlignment.Center;

                // LEGEND.
                sfChart.Legend.DockPosition = ChartDock.Bottom;
                sfChart.Legend.Orientation = Com.Syncfusion.Charts.Enums.Orientation.Vertical;
                sfChart.SetBackgroundColor(Color.White);
                sfChart.Legend.Visibility = Visibility.Visible;
                sfChart.Legend.ToggleSeriesVisibility = true;

                var chartData = new ObservableArrayList();
                for (var i = 0; i < tableData.Count; i++)
                {
                    // Each point's x is "label (value)", so a label "Main" with value "1500" gives
                    // "Main (1500)"; y is that value converted to an int by
                    // General.ConvertStringToInt.
                    chartData.Add(new ChartDataPoint(
                        (Java.Lang.Object)(tableData[i]["label"] + " (" + tableData[i]["value"] + ")"),
                        (Java.Lang.Object)General.ConvertStringToInt(tableData[i]["value"])
                    ));
                }

                // StartAngle 75 and EndAngle 435 span a full 360 degrees, rotated so the first
                // slice begins at 75 degrees.
                var pieSeries = new PieSeries
                {
                    LegendIcon = ChartLegendIcon.Circle,
                    DataSource = chartData,
                    DataMarkerPosition = CircularSeriesDataMarkerPosition.OutsideExtended,
                    StartAngle = 75,
                    SmartLabelsEnabled = true,
                    EndAngle = 435,
                };
                pieSeries.DataMarker.ShowLabel = true;
                pieSeries.ConnectorType = ConnectorType.Bezier;
                pieSeries.DataMarker.LabelStyle.TextColor = Color.White;
                // Data marker labels use digit grouping, so 1234567 shows as "1,234,567".
                pieSeries.DataMarker.LabelStyle.LabelFormat = "#,###,###";

                // Five slice colors, one for each row of a top-five list.
                var custom = new List<Java.Lang.Integer>();
                custom.Add(new Java.Lang.Integer(Color.ParseColor("#E88C39")));
                custom.Add(new Java.Lang.Integer(Color.ParseColor("#69C2E6")));
                custom.Add(new Java.Lang.Integer(Color.ParseColor("#98CF3A")));
                custom.Add(new Java.Lang.Integer(Color.ParseColor("#EB73C6")));
                custom.Add(new Java.Lang.Integer(Color.ParseColor("#F9CF3E")));
                pieSeries.ColorModel.ColorPalette = ChartColorPalette.Custom;
                pieSeries.ColorModel.CustomColors = custom;

                sfChart.Series.Add(pieSeries);

                return sfChart;
            }
        }
        #endregion
    }
}
