/*
 * Lists the product groups for one dealership and period, up to 20 rows per page. The host
 * activity's intent supplies the value, the period label and the dealership. RefreshData fetches a
 * page on a worker task; back on the UI thread it replaces the rows for page one or appends them
 * otherwise, then advances _pageNumber. A pull restarts at page one, and a scroll callback asks
 * for the next page once the last row is on screen and every earlier page came back full. The
 * nested adapter reads _tableData, _pageNumber and _isReloadingData directly, so these fields
 * decide whether rows, a trailing loading row or one no-results row are shown.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    public class Dashboard_ContractDealershipDetailsFragment : Fragment
    {
        #region Constants
            /// <summary>
            /// Page size: a page with this many rows means another may follow, and a shorter one
            /// ends the list.
            /// </summary>
            private int MAX_CELL_COUNT = 20;
        #endregion
        #region Fields
            private RecyclerView _recyclerView;
            private RecyclerView.LayoutManager _layoutManager;
            private DealershipDetailsListAdapter _adapter;
            private RecyclerViewOnScrollListener _scrollListener;
            private SwipeRefreshLayout _swipeRefreshLayout;
            private Android.Support.V7.Widget.Toolbar _toolBarBottom;
        
            private List<Dictionary<string, string>> _tableData;
            /// <summary>
            /// Next page to request. It starts at 1 and is advanced only after a successful load,
            /// so after n successful pages it is n + 1.
            /// </summary>
            private int _pageNumber;
            /// <summary>
            /// Read from the intent with a default of 0. A value of 0 or less makes every fetch add
            /// no rows, for example when the period's contract count is 0.
            /// </summary>
            private int _selectedValue;
            private string _selectedDetails;
            private string _selectedDealership;
            private string _refreshedTimestamp;
            /// <summary>
            /// Set while a fetch runs. Pull and scroll both check it so that only one fetch is in
            /// flight, and the adapter uses it to size the loading row.
            /// </summary>
            private bool _isReloadingData;
        #endregion
        #region Base Overrides
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                _pageNumber = 1;
                _isReloadingData = false;
                // A retained fragment runs this once per instance, so the intent is read once and
                // the state survives a rotation.
                _selectedValue = Activity.Intent.GetIntExtra("SELECTED_VALUE", 0);
                _selectedDetails = Activity.Intent.GetStringExtra("SELECTED_DETAILS");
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
                SetTitle();
                // After a rotation the retained fragment already has its rows, so only a fresh
                // instance triggers the first fetch; the new views are bound to the existing rows.
                if (_tableData == null)
                {
                    _tableData = new List<Dictionary<string, string>>();
                    RefreshData();
                }
            }
            public override void OnDestroyView()
            {
                base.OnDestroyView();
                // SetSwipeRefreshLayout attaches the handler again to the new layout whenever the
                // view is recreated.
                _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
            }
        #endregion
        #region Set Layout
            private void SetTitle()
            {
                // For example, a details value of MTD gives the title "Top Product Groups MTD".
                Activity.Title = $"Top Product Groups {_selectedDetails}";
            }
            private void SetToolBarBottom(View view)
            {
                _toolBarBottom = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.toolbar_bottom);
                // Shows the stored label, so a recreated view shows the last result or
                // "Updating..." instead of an empty bar.
                _toolBarBottom.FindViewById<TextView>(Resource.Id.toolbarlayout_titletextview).Text = _refreshedTimestamp;
            }
        #endregion
        #region Set RecyclerView
            private void SetRecyclerView(View view)
            {
                _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
                _layoutManager = new LinearLayoutManager(Activity);
                _recyclerView.SetLayoutManager(_layoutManager);
                _adapter = new DealershipDetailsListAdapter(this, Activity);
                _recyclerView.SetAdapter(_adapter);

                // The callback fetches the next page when the last adapter position is on screen.
                // For example, with 20 rows plus the loading row (21 items), first visible
                // position 12 and 9 children, 9 + 12 >= 21 holds. The count test, 20 == (2 - 1) *
                // 20, holds only while every loaded page was full, so a short last page stops
                // further fetches.
                _scrollListener = new RecyclerViewOnScrollListener(Activity, () =>
                {
                    int visibleItemCount = _recyclerView.ChildCount;
                    int totalItemCount = _recyclerView.GetAdapter().ItemCount;
                    int firstVisibleItem = ((LinearLayoutManager)_layoutManager).FindFirstVisibleItemPosition();
                    if (visibleItemCount + firstVisibleItem >= totalItemCount && _tableData.Count == (_pageNumber - 1) * MAX_CELL_COUNT && !_isReloadingData)
                    {
                        RefreshData();
                    }
                });
                _recyclerView.AddOnScrollListener(_scrollListener);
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
            /// Starts over at page one but keeps the old rows on screen until the new first page
            /// replaces them. A pull while a fetch runs does nothing here, and that fetch's
            /// continuation clears the spinner.
            /// </summary>
            private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
            {
                // If we refresh while viewing this fragment, reset _pageNumber
                if (!_isReloadingData)
                {
                    _pageNumber = 1;
                    _refreshedTimestamp = "Updating...";
                    _toolBarBottom.FindViewById<TextView>(Resource.Id.toolbarlayout_titletextview).Text = _refreshedTimestamp;
                    RefreshData();
                }
            }
        #endregion
        #region Asynchronous Data Loading
            private void RefreshData()
            {
                _isReloadingData = true;
                // Filled on the worker thread and read only in the continuation, which runs after
                // the worker has finished.
                List<Dictionary<string, string>> newTableData = new List<Dictionary<string, string>>();
                Task.Factory.StartNew(() =>
                {
                    // Requests the page numbered by _pageNumber as it stands when the worker runs,
                    // for this dealership and period.
                    TopProductGroups.NewDataSet topProductGroups = new DashboardBroker().GetTopProductGroups(_pageNumber, string.Empty, _selectedDealership, _selectedDetails);

                    if (_selectedValue > 0)
                    {
                        // A null Table1 leaves the page empty. That counts as a short page: no
                        // results on page one, or the end of the list later.
                        if (topProductGroups.Table1 != null)
                        {
                            for (int x = 0; x < topProductGroups.Table1.Length; x++)
                            {
                                // Each row stores the product group under "label" and the subtotal
                                // as text under "value", the keys the adapter reads back.
                                newTableData.Add(
                                    new Dictionary<string, string>()
                                    {
                                        { "label", topProductGroups.Table1[x].ProductGroup },
                                        { "value", topProductGroups.Table1[x].SubTotal.ToString() }
                                    });
                            }
                        }
                    }
                }).ContinueWith(task =>
                {
                    // Cleared before the IsAdded check, so a fragment that is added again later
                    // can still start a fetch.
                    _isReloadingData = false;
                    // A fragment detached during the fetch has no views to update, so the result
                    // is dropped.
                    if (!IsAdded)
                    {
                        return;
                    }
                    // Clears the pull spinner whichever way the fetch started.
                    _swipeRefreshLayout.Refreshing = false;
                    // A failed fetch keeps the rows and the page number, so the same page is
                    // fetched again on the next pull or scroll.
                    if (task.Exception != null)
                    {
                        ExceptionHandler.HandleException(Activity, task.Exception.InnerException);
                        return;
                    }
                    // Checked before the increment: page one replaces the rows and later pages
                    // append. For example, a first page of 20 rows leaves _pageNumber at 2 with 20
                    // rows, so ItemCount gives 21 with a loading row last.
                    bool isFirstPage = _pageNumber == 1;
                    _pageNumber++;
                    if (isFirstPage)
                    {
                        _tableData.Clear();
                        _tableData.AddRange(newTableData);
                        // The old rows, the loading row and the new page can differ in number, so
                        // the whole list is rebound.
                        _adapter.NotifyDataSetChanged();

                        // A filter that is not kept updated labels the list with its report date.
                        // With no filter or with KeepUpdated on, the label shows the time this
                        // first page loaded.
                        if (User.Instance.DashboardFilter != null && !User.Instance.DashboardFilter.KeepUpdated)
                        {
                            _refreshedTimestamp = $"Updated Through:\n{User.Instance.DashboardFilter.ReportDate.ToString("MMM dd, yyyy")}";
                        }
                        else
                        {
                            _refreshedTimestamp = $"Updated:\n{DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt")}";
                        }
                        _toolBarBottom.FindViewById<TextView>(Resource.Id.toolbarlayout_titletextview).Text = _refreshedTimestamp;
                    }
                    else
                    {
                        _tableData.AddRange(newTableData);
                        // An appended page replaces the loading row at the old row count, and a
                        // short page ends the list without one, so the whole list is rebound.
                        _adapter.NotifyDataSetChanged();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        #endregion

        /// <summary>
        /// Binds straight from the fragment's fields rather than a copy, so each change to
        /// _tableData is followed by a notify call on the UI thread.
        /// </summary>
        public class DealershipDetailsListAdapter : RecyclerView.Adapter
        {
            #region Constants
                /// <summary>
                /// View type ids returned by GetItemViewType; OnCreateViewHolder treats any other
                /// id as loading.
                /// </summary>
                private const int VIEW_LOADING = 0;
                private const int VIEW_PRODUCT_GROUP = 1;
                private const int VIEW_NO_RESULTS = 2;
            #endregion
            #region Fields
                private Dashboard_ContractDealershipDetailsFragment _fragment = null;
                private Android.Content.Context _context = null;
            #endregion
            #region Constructor
                public DealershipDetailsListAdapter(Dashboard_ContractDealershipDetailsFragment fragment, Android.Content.Context context) { _fragment = fragment; _context = context; }
            #endregion
            #region RecyclerView Overrides
                public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
                {
                    switch (viewType)
                    {
                        case VIEW_PRODUCT_GROUP:
                            View productGroupView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_Item, parent, false);
                            return new Dashboard_ItemViewHolder(productGroupView);
                        case VIEW_NO_RESULTS:
                            View noResultsView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResults, parent, false);
                            return new General_NoResultsViewHolder(noResultsView);
                        case VIEW_LOADING:
                        default:
                            View loadingView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_Loading, parent, false);
                            return new General_LoadingViewHolder(loadingView);
                    }
                }

                public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
                {
                    List<Dictionary<string, string>> tableData = _fragment._tableData;
                    bool isReloadingData = _fragment._isReloadingData;
                    // Holders are matched on their exact type, so a subclass of one of these
                    // holders would get no binding.
                    if (holder.GetType() == typeof(Dashboard_ItemViewHolder))
                    {
                        Dashboard_ItemViewHolder productGroupViewHolder = holder as Dashboard_ItemViewHolder;
                        productGroupViewHolder.titleTextView.Text = tableData[position]["label"];
                        // General.ConvertStringToInt turns the stored text back into a number,
                        // which is shown with N0 grouping, for example 12345 as "12,345" under an
                        // en-US culture.
                        productGroupViewHolder.detailTextView.Text = General.ConvertStringToInt(tableData[position]["value"]).ToString("N0"); ;
                    }
                    else if (holder.GetType() == typeof(General_LoadingViewHolder))
                    {
                        General_LoadingViewHolder loadingViewHolder = holder as General_LoadingViewHolder;
                        loadingViewHolder.progressBar.Indeterminate = true;
                        //Setting RecyclerView to fill pageLayout
                        if (tableData.Count == 0 && isReloadingData)
                        {
                            // An empty list during a fetch gets a loading row as tall as the
                            // fragment's view minus the bottom toolbar, while a trailing loading
                            // row below loaded rows wraps its content. Both branches set height
                            // and colour because holders are reused.
                            loadingViewHolder.ItemView.SetBackgroundColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(_fragment.Activity, Resource.Color.colorWhiteSmoke)));
                            loadingViewHolder.ItemView.LayoutParameters.Height = _fragment.View.Height - _fragment._toolBarBottom.Height;
                        }
                        else
                        {
                            loadingViewHolder.ItemView.SetBackgroundColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(_fragment.Activity, Resource.Color.colorWhite)));
                            loadingViewHolder.ItemView.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                        }
                    }
                    else if (holder.GetType() == typeof(General_NoResultsViewHolder))
                    {
                        // Sized like the full-page loading row, so an empty result fills the area
                        // above the bottom toolbar.
                        General_NoResultsViewHolder noResultsviewHolder = holder as General_NoResultsViewHolder;
                        //Setting RecyclerView to fill pageLayout
                        noResultsviewHolder.ItemView.LayoutParameters.Height = _fragment.View.Height - _fragment._toolBarBottom.Height;
                        noResultsviewHolder.ItemView.SetBackgroundColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(_fragment.Activity, Resource.Color.colorWhiteSmoke)));
                    }
                }

                /// <summary>
                /// Adds a trailing loading row unless the last page came back short. No data on
                /// page 1 gives 0 + 1 = 1 loading row, and 20 rows after page 1 give 21 items. 13
                /// rows after page 1 are below 20, so the count is 13, and 0 rows after page 1 give
                /// 1 no-results row.
                /// </summary>
                public override int ItemCount
                {
                    get
                    {
                        List<Dictionary<string, string>> tableData = _fragment._tableData;
                        int pageNumber = _fragment._pageNumber;
                        int maxCellCount = _fragment.MAX_CELL_COUNT;

                        if (tableData.Count < (pageNumber - 1) * maxCellCount)
                        {
                            if (tableData.Count > 0)
                            {
                                return tableData.Count;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            return tableData.Count + 1;
                        }
                    }
                }

                /// <summary>
                /// The loading row sits at index tableData.Count while on page 1 (the first load or
                /// a pull restart) or while every loaded page was full. Any other position is a
                /// product group, or the no-results row when there are no rows; for example, 0 rows
                /// with _pageNumber 2 put no-results at position 0.
                /// </summary>
                public override int GetItemViewType(int position)
                {
                    List<Dictionary<string, string>> tableData = _fragment._tableData;
                    int pageNumber = _fragment._pageNumber;
                    int maxCellCount = _fragment.MAX_CELL_COUNT;

                    if (position == tableData.Count && (pageNumber == 1 || (pageNumber > 1 && tableData.Count == (pageNumber - 1) * maxCellCount)))
                    {
                        return VIEW_LOADING;
                    }
                    else if (tableData.Count > 0)
                    {
                        return VIEW_PRODUCT_GROUP;
                    }
                    else
                    {
                        return VIEW_NO_RESULTS;
                    }
                }
            #endregion
        }
    }
}
