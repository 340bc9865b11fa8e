/*
 * Drives a search screen where a submitted query, typed or filled from a scanned barcode, starts
 * an asynchronous agreement search and the results are shown grouped by the field each result
 * matched. The fragment owns the state (`_searchResultList`, `_isSearchingData`, `_noResults`),
 * and `ClaimsSearchListAdapter` reads those fields directly to pick either one row per group or a
 * single loading, no-results or empty-search row. Each group row holds a nested
 * `ResultsListAdapter` that shows a header plus at most three results. Tapping a result or a
 * header serializes the chosen data to XML and passes it to another activity in an intent extra.
 * The fragment must set its flags before calling `NotifyDataSetChanged`, since the adapter rereads
 * them on every count and bind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;

using MELBETRA.PortableLibrary;

using static Android.Support.V7.Widget.SearchView;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Claims Desktop Search List Fragment
    /// </summary>
    public class ClaimsDesktop_SearchListFragment : Fragment
    {
        #region Constant Variables
        /// <summary>
        /// Pairs the barcode launch in `OnOptionsItemSelected` with the check in
        /// `OnActivityResult`, so only that activity's result fills the search field.
        /// </summary>
        const int VISION_BARCODE_CAPTURE_REQUEST_CODE = 0;
        /// <summary>
        /// Key of the extra that holds the scanned value in the barcode activity's result intent.
        /// </summary>
        const string VISION_BARCODE_CAPTURE_RESULT_TAG = "SCANNED_BARCODE";
        #endregion

        #region Public Variables
        /// <summary>
        /// Bridges the Java `SearchView` listener interface to a C# delegate, so the fragment can
        /// handle a submitted query in a lambda.
        /// </summary>
        public class SearchQueryTextListener : Java.Lang.Object, IOnQueryTextListener
        {
            public SearchQueryTextListener(Context context, Action<string> OnQueryTextSubmitAction)
            {
                this.onQueryTextSubmit = OnQueryTextSubmitAction;
            }

            /// <summary>
            /// Returning true tells `SearchView` that the listener handled the change, so typing
            /// alone never triggers a search here.
            /// </summary>
            public bool OnQueryTextChange(string newText)
            {
                return true;
            }

            /// <summary>
            /// Returning true marks the submit as handled by the listener, so `SearchView` does not
            /// run its own default search action.
            /// </summary>
            public bool OnQueryTextSubmit(string query)
            {
                onQueryTextSubmit(query);
                return true;
            }

            Action<string> onQueryTextSubmit;
        }

        /// <summary>
        /// Top-level list adapter. It has one row per distinct `SearchCriteria.FieldName` in the
        /// fragment's results, or else exactly one status row. `ItemCount` and `GetItemViewType`
        /// must stay in step with each other.
        /// </summary>
        public class ClaimsSearchListAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
        {
            #region Constant Variables
            /// <summary>
            /// View type ids returned by `GetItemViewType`; `VIEW_EMPTY_SEARCH` is also the
            /// fallback branch in `OnCreateViewHolder`.
            /// </summary>
            const int VIEW_CUSTOMER_LIST = 0;
            const int VIEW_AGREEMENT_LIST = 1;
            const int VIEW_VIN_LIST = 2;
            const int VIEW_LOADING = 3;
            const int VIEW_NO_RESULTS = 4;
            const int VIEW_EMPTY_SEARCH = 5;
            #endregion

            #region Constructors
            public ClaimsSearchListAdapter(Context context, ClaimsDesktop_SearchListFragment fragment)
            {
                _context = context;
                _fragment = fragment;
            }
            #endregion

            #region Methods
            /// <summary>
            /// The three group types inflate the same layout and differ only in holder class, which
            /// is what `OnBindViewHolder` dispatches on.
            /// </summary>
            public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                Android.Support.V7.Widget.RecyclerView.ViewHolder vh;
                if (viewType == VIEW_CUSTOMER_LIST)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.claimsdesktop_search_searchresultlist, parent, false);
                    vh = new Search_CustomerListViewHolder(view);
                }
                else if (viewType == VIEW_AGREEMENT_LIST)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.claimsdesktop_search_searchresultlist, parent, false);
                    vh = new Search_AgreementListViewHolder(view);
                }
                else if (viewType == VIEW_VIN_LIST)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.claimsdesktop_search_searchresultlist, parent, false);
                    vh = new Search_VinListViewHolder(view);
                }
                else if (viewType == VIEW_LOADING)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.general_loading, parent, false);
                    // Stretches the loading row to the list's height, so the spinner fills the
                    // whole area rather than a single row.
                    view.LayoutParameters.Height = parent.Height;
                    vh = new General_LoadingViewHolder(view);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.general_noresults, parent, false);
                    vh = new General_NoResultsViewHolder(view);
                }
                else
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.claimsdesktop_search_emptysearch, parent, false);
                    vh = new Search_EmptySearchViewHolder(view);
                }

                return vh;
            }

            /// <summary>
            /// Each bind builds a new nested layout manager and `ResultsListAdapter`, filtered by
            /// the same field-name strings that `GetItemViewType` maps. The click handlers capture
            /// that filtered list, so a click always refers to the group that was bound.
            /// </summary>
            public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
            {
                var searchResultList = _fragment._searchResultList;

                if (holder.GetType() == typeof(Search_CustomerListViewHolder))
                {
                    var customerListVH = holder as Search_CustomerListViewHolder;
                    var recyclerViewLayoutManager = new LinearLayoutManager(_context);
                    customerListVH.recyclerView.SetLayoutManager(recyclerViewLayoutManager);

                    // Example: with five results named "Customers" and two named "VINs", this row
                    // gets the five customers, and the nested adapter shows a header plus the
                    // first three.
                    var searchResults = searchResultList.Items.Where(x => x.SearchCriteria.FieldName == "Customers").ToList();
                    var recyclerViewAdapter = new ResultsListAdapter(_context, searchResults, "Matching Customers");
                    recyclerViewAdapter.ItemClick += (sender, e) =>
                    {
                        // The nested adapter has already shifted `e` past its header row, so it
                        // indexes `searchResults` directly.
                        ShowDetails(searchResults, e);
                    };
                    recyclerViewAdapter.HeaderClick += (d, e) =>
                    {
                        ShowMoreResults(searchResults);
                    };
                    customerListVH.recyclerView.SetAdapter(recyclerViewAdapter);
                    recyclerViewAdapter.NotifyDataSetChanged();
                }
                else if (holder.GetType() == typeof(Search_AgreementListViewHolder))
                {
                    var agreementListVH = holder as Search_AgreementListViewHolder;
                    var recyclerViewLayoutManager = new LinearLayoutManager(_context);
                    agreementListVH.recyclerView.SetLayoutManager(recyclerViewLayoutManager);

                    var searchResults = searchResultList.Items.Where(x => x.SearchCriteria.FieldName == "Agreement Numbers").ToList();
                    var recyclerViewAdapter = new ResultsListAdapter(_context, searchResults, "Matching Agreement Numbers");
                    recyclerViewAdapter.ItemClick += (sender, e) =>
                    {
                        ShowDetails(searchResults, e);
                    };
                    recyclerViewAdapter.HeaderClick += (d, e) =>
                    {
                        ShowMoreResults(searchResults);
                    };
                    agreementListVH.recyclerView.SetAdapter(recyclerViewAdapter);
                    recyclerViewAdapter.NotifyDataSetChanged();
                }
                else if (holder.GetType() == typeof(Search_VinListViewHolder))
                {
                    var vinListVH = holder as Search_VinListViewHolder;
                    var recyclerViewLayoutManager = new LinearLayoutManager(_context);
                    vinListVH.recyclerView.SetLayoutManager(recyclerViewLayoutManager);

                    var searchResults = searchResultList.Items.Where(x => x.SearchCriteria.FieldName == "VINs").ToList();
                    var recyclerViewAdapter = new ResultsListAdapter(_context, searchResults, "Matching VINs");
                    recyclerViewAdapter.ItemClick += (sender, e) =>
                    {
                        ShowDetails(searchResults, e);
                    };
                    recyclerViewAdapter.HeaderClick += (d, e) =>
                    {
                        ShowMoreResults(searchResults);
                    };
                    vinListVH.recyclerView.SetAdapter(recyclerViewAdapter);
                    recyclerViewAdapter.NotifyDataSetChanged();
                }
                else if (holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    var loadingHolder = holder as General_LoadingViewHolder;
                    // The loading layout's progress bar has no fixed progress, so it is set to
                    // spin.
                    loadingHolder.progressBar.Indeterminate = true;
                }
            }

            /// <summary>
            /// A position is the index of a group name in the order the names first appear in the
            /// results, because LINQ `Distinct` keeps first-occurrence order. Example: names VINs,
            /// Customers, VINs give ["VINs","Customers"], so position 0 gets the VIN list and
            /// position 1 the customer list. Any other name gets the customer view type.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                var isSearching = _fragment._isSearchingData;
                var searchResultList = _fragment._searchResultList;
                var noResults = _fragment._noResults;

                if (!isSearching && searchResultList.Items.Count > 0)
                {
                    var fieldNames = searchResultList.Items.Select(x => x.SearchCriteria.FieldName).Distinct().ToList();
                    switch (fieldNames[position])
                    {
                        case "Customers":
                            return VIEW_CUSTOMER_LIST;
                        case "Agreement Numbers":
                            return VIEW_AGREEMENT_LIST;
                        case "VINs":
                            return VIEW_VIN_LIST;
                        default:
                            return VIEW_CUSTOMER_LIST;
                    }
                }
                else
                {
                    // With no results to show, an active search takes precedence. Otherwise
                    // `_noResults` tells a finished empty search apart from a screen where nothing
                    // has been searched yet.
                    if (isSearching)
                    {
                        return VIEW_LOADING;
                    }
                    else
                    {
                        if (noResults)
                        {
                            return VIEW_NO_RESULTS;
                        }
                        else
                        {
                            return VIEW_EMPTY_SEARCH;
                        }
                    }
                }
            }

            /// <summary>
            /// Mirrors `GetItemViewType`. It returns one row per distinct field name when results
            /// exist and no search is running, and one status row in each other case.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    var isSearching = _fragment._isSearchingData;
                    var searchResultList = _fragment._searchResultList;
                    var noResults = _fragment._noResults;

                    if (!isSearching && searchResultList.Items.Count > 0)
                    {
                        return searchResultList.Items.Select(x => x.SearchCriteria.FieldName).Distinct().Count();
                    }
                    else
                    {
                        if (isSearching)
                        {
                            return 1;
                        }
                        else
                        {
                            if (noResults)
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
            }

            /// <summary>
            /// Serializes the tapped result's `Agreement` to XML and sends it as the
            /// `AGREEMENT_XML` extra, so the details activity must deserialize it with the same
            /// `Agreement` type. `position` is an index into the group's list, not an adapter
            /// position.
            /// </summary>
            private void ShowDetails(List<SearchResult> searchResults, int position)
            {
                Intent detailsIntent = new Intent();
                XmlSerializer searchResultXmlSerializer = new XmlSerializer(typeof(Agreement));
                string searchResultXml;
                using (var sw = new StringWriter())
                {
                    using (var writer = System.Xml.XmlWriter.Create(sw))
                    {
                        searchResultXmlSerializer.Serialize(writer, searchResults[position].Agreement);
                        searchResultXml = sw.ToString();
                    }
                }
                detailsIntent.SetClass(_context, typeof(ClaimsDesktop_DetailsActivity));
                detailsIntent.PutExtra("AGREEMENT_XML", searchResultXml);
                _context.StartActivity(detailsIntent);
            }

            /// <summary>
            /// Wraps the whole group, including results beyond the three shown, in a new
            /// `SearchResultList`, and sends it as XML in the `SEARCH_RESULT_LIST_XML` extra for
            /// the full results screen.
            /// </summary>
            private void ShowMoreResults(List<SearchResult> searchResults)
            {
                var searchResultList = new SearchResultList();
                searchResultList.Items = searchResults;

                Intent showMoreIntent = new Intent();
                XmlSerializer searchResultListSerializer = new XmlSerializer(typeof(SearchResultList));
                string searchResultListXml;
                using (var sw = new StringWriter())
                {
                    using (var writer = System.Xml.XmlWriter.Create(sw))
                    {
                        searchResultListSerializer.Serialize(writer, searchResultList);
                        searchResultListXml = sw.ToString();
                    }
                }
                showMoreIntent.SetClass(_context, typeof(ClaimsDesktop_SearchResultsActivity));
                showMoreIntent.PutExtra("SEARCH_RESULT_LIST_XML", searchResultListXml);
                _context.StartActivity(showMoreIntent);
            }
            #endregion

            #region Private Variables
            /// <summary>
            /// Back-reference used to read the fragment's private search state on every count and
            /// bind.
            /// </summary>
            private ClaimsDesktop_SearchListFragment _fragment;
            private Context _context;
            #endregion
        }

        /// <summary>
        /// Nested adapter for one group. Row 0 is a header with the group title, and rows 1 to 3
        /// show up to three results, with taps raised as `ItemClick` and `HeaderClick` events.
        /// </summary>
        public class ResultsListAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
        {
            #region Constant Variables
            const int VIEW_HEADER = 0;
            const int VIEW_CLAIM = 1;
            #endregion

            #region Constructors
            public ResultsListAdapter(Context context, List<SearchResult> searchResults, string title)
            {
                _searchResultList = new SearchResultList();
                _context = context;
                _searchResultList.Items = searchResults;
                _title = title;
            }
            #endregion

            #region Methods
            public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                Android.Support.V7.Widget.RecyclerView.ViewHolder vh;
                if (viewType == VIEW_HEADER)
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.claimsdesktop_search_header, parent, false);
                    // The holders receive this adapter's private click methods, which turn taps
                    // into the public events.
                    vh = new Search_HeaderViewHolder(view, OnHeaderClick);
                }
                else
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.claims_claim_agreement, parent, false);
                    vh = new Claim_AgreementViewHolder(view, OnItemClick);
                }

                return vh;
            }

            public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Search_HeaderViewHolder))
                {
                    var headerViewHolder = holder as Search_HeaderViewHolder;
                    headerViewHolder.headerTextView.Text = _title;
                    // The header becomes tappable, and shows its show-more button, only when
                    // results are hidden by the cap in `ItemCount`. Example: three results give
                    // four rows with no button, while five results still give four rows but show
                    // the button.
                    if (_searchResultList.Items.Count < 4)
                    {
                        headerViewHolder.headerFrameLayout.Focusable = false;
                        headerViewHolder.headerFrameLayout.Clickable = false;
                        headerViewHolder.headerShowMoreButton.Visibility = ViewStates.Invisible;
                    }
                    else
                    {
                        headerViewHolder.headerFrameLayout.Focusable = true;
                        headerViewHolder.headerFrameLayout.Clickable = true;
                        headerViewHolder.headerShowMoreButton.Visibility = ViewStates.Visible;
                    }
                }
                else if (holder.GetType() == typeof(Claim_AgreementViewHolder))
                {
                    var searchResultsVH = holder as Claim_AgreementViewHolder;
                    // Row 0 is the header, so adapter position 1 maps to result index 0.
                    searchResultsVH.customerNameTextView.Text = _searchResultList.Items[position - 1].Agreement.Customer.FullName.Trim();
                    searchResultsVH.agreementNumberTextView.Text = _searchResultList.Items[position - 1].Agreement.Contract.AgreementNumber;
                    searchResultsVH.productFamilyTextView.Text = _searchResultList.Items[position - 1].Agreement.Contract.ProductFamily;
                    searchResultsVH.contractStatusTextView.Text = _searchResultList.Items[position - 1].Agreement.Contract.ContractStatus.ToUpper();
                }
            }

            public override int GetItemViewType(int position)
            {
                if (position == 0)
                {
                    return VIEW_HEADER;
                }
                else
                {
                    return VIEW_CLAIM;
                }
            }

            public override int ItemCount
            {
                get
                {
                    // Example: two results give three rows; ten results give four rows, the header
                    // and the first three results.
                    if (_searchResultList.Items.Count < 4)
                    {
                        return _searchResultList.Items.Count + 1; //header + results count
                    }
                    else
                    {
                        return 4;
                    }
                }
            }

            /// <summary>
            /// Converts the adapter position to a results index before raising `ItemClick`,
            /// matching the `position - 1` used in `OnBindViewHolder`.
            /// </summary>
            void OnItemClick(int position)
            {
                if (ItemClick != null)
                {
                    ItemClick(this, position - 1); //header is 0 => items will be index 1 
                }
            }

            /// <summary>
            /// Passes the header position unchanged; the subscribers in `ClaimsSearchListAdapter`
            /// ignore it and open the whole group.
            /// </summary>
            void OnHeaderClick(int position)
            {
                if (HeaderClick != null)
                {
                    HeaderClick(this, position);
                }
            }

            public event EventHandler<int> ItemClick;
            public event EventHandler<int> HeaderClick;
            #endregion

            #region Private Variables
            private Context _context;
            private SearchResultList _searchResultList;
            private string _title;
            #endregion
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Current results. It is created in `OnCreate` so the adapter never reads null, and
        /// `LoadSearchResultList` replaces its items.
        /// </summary>
        private SearchResultList _searchResultList;

        private Android.Support.V7.Widget.Toolbar _toolBar;

        private Android.Support.V7.Widget.SearchView _searchView;
        private RecyclerView _recyclerView;
        private Android.Support.V7.Widget.RecyclerView.LayoutManager _layoutManager;
        private ClaimsSearchListAdapter _adapter;
        /// <summary>
        /// Token source for the search in flight. A new one is made on each submit, and the old one
        /// is cancelled if a search is still running.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// True from a submit until its result or error arrives; it makes the adapter show the
        /// loading row.
        /// </summary>
        private bool _isSearchingData;
        /// <summary>
        /// Set only by `LoadSearchResultList`, true when a completed search returned zero items.
        /// </summary>
        private bool _noResults;
        /// <summary>
        /// Trimmed last submitted query. `SetSearchView` puts it back into the field when the menu
        /// is prepared again.
        /// </summary>
        private string _searchViewQuery;
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Initializes the state the adapter reads before any view exists. `SetHasOptionsMenu`
        /// makes the menu callbacks, which hold the search field, run at all.
        /// </summary>
        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _searchResultList = new SearchResultList();

            _isSearchingData = false;
            _noResults = false;
            _searchViewQuery = string.Empty;

            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.claimsdesktop_search_searchlist, container, false);
        }

        /// <summary>
        /// Assigns `_toolBar` and `_adapter`, both of which `SetSearchView` and the submit handler
        /// use later.
        /// </summary>
        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SetToolbar(view);
            SetRecyclerView(view);
        }

        /// <summary>
        /// Passing true to `SetQuery` submits at once, so a scanned barcode goes through the same
        /// listener and search path as a typed query.
        /// </summary>
        public override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            if (requestCode == VISION_BARCODE_CAPTURE_REQUEST_CODE)
            {
                if (resultCode == Result.Ok)
                {
                    string barcodeValue = data.Extras.GetString(VISION_BARCODE_CAPTURE_RESULT_TAG);
                    // An empty scan is ignored, leaving the current query and results as they are.
                    if (barcodeValue != string.Empty)
                    {
                        //populate search field with barcode value and search
                        _searchView.SetQuery(barcodeValue, true);
                        _adapter.NotifyDataSetChanged();
                    }
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// `ExpandActionView` opens the search field as soon as the menu appears. The barcode
        /// action is shown only on devices with a camera. `_searchView` is only captured here;
        /// `OnPrepareOptionsMenu` configures it.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            inflater.Inflate(Resource.Menu.menu_search, menu);

            var item = menu.FindItem(Resource.Id.action_search);
            item.ExpandActionView();

            var barcodeItem = menu.FindItem(Resource.Id.action_barcode);
            barcodeItem.SetVisible(HasCameraHardware(Activity));

            _searchView = (Android.Support.V7.Widget.SearchView)item.ActionView;
        }

        /// <summary>
        /// Runs each time the menu is prepared, so the listener and styling are applied again and
        /// the saved query is restored.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            SetSearchView();
        }

        /// <summary>
        /// Hides the keyboard before any action. Every item other than the barcode action,
        /// including the toolbar's up arrow, is handled as a back press.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (Activity.CurrentFocus != null)
            {
                InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }

            switch (item.ItemId)
            {
                case (Resource.Id.action_barcode):
                    {
                        Intent intent = new Intent();
                        intent.SetClass(Activity, typeof(Vision_BarcodeCaptureActivity));

                        //pass parameters
                        intent.PutExtra("AutoFocus", true);
                        intent.PutExtra("UseFlash", false);

                        // The scanned value comes back through `OnActivityResult` under this
                        // request code.
                        StartActivityForResult(intent, VISION_BARCODE_CAPTURE_REQUEST_CODE);
                        break;
                    }
                default:
                    {
                        Activity.OnBackPressed();
                        break;
                    }
            }
            return base.OnOptionsItemSelected(item);
        }
        #endregion

        #region Private Methods
        private void SetSearchView()
        {
            _searchView.QueryHint = "Search Agreements";
            _searchView.SetIconifiedByDefault(false);

            // Submit path: hide the keyboard, cancel any running search, show the loading row,
            // then start the search and handle its outcome on the UI thread.
            _searchView.SetOnQueryTextListener(new SearchQueryTextListener(Activity, (query) =>
            {
                _searchView.ClearFocus();
                InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(_searchView.WindowToken, HideSoftInputFlags.None);

                // Cancelling the older search lets its continuation return on `IsCanceled` rather
                // than overwrite the newer results.
                if (_isSearchingData)
                {
                    _cancellationTokenSource.Cancel();
                }

                // The flag is set and the adapter is notified before the call starts, so the
                // loading row replaces the current list immediately.
                _isSearchingData = true;
                _adapter.NotifyDataSetChanged();
                _searchViewQuery = query.Trim();
                _cancellationTokenSource = new CancellationTokenSource();
                // The continuation is scheduled on the current synchronization context because it
                // updates the adapter, which must happen on the UI thread.
                eBusinessManager.SearchAgreementsWithClaimActivity_ByValue(1, new SearchCriteria() { FieldName = "", FieldValue = query.Trim() }, _cancellationTokenSource).ContinueWith((arg) =>
                {
                    // A search cancelled by a newer one leaves the list to that one; a failed one
                    // ends the search and shows the error.
                    if (arg.IsCanceled)
                    {
                        return;
                    }
                    if (arg.Exception == null)
                    {
                        LoadSearchResultList(arg.Result);
                    }
                    else
                    {
                        _isSearchingData = false;
                        _adapter.NotifyDataSetChanged();
                        // The task's `Exception` is an `AggregateException`, so its inner
                        // exception is passed on as the actual failure.
                        ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                    }
                }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }));

            // Caps the field at 70% of the toolbar width. Example: a 1000 px toolbar allows 700
            // px.
            _searchView.MaxWidth = (int)(_toolBar.Width * 0.7);

            // These ids name internal views of the support `SearchView`, which are restyled here
            // for background, icon, text and close button.
            var searchViewLayout = _searchView.FindViewById<LinearLayout>(Resource.Id.search_bar);

            //use rounded corners and set the color to the button color
            GradientDrawable radiusDrawable = new GradientDrawable();
            // `GradientDrawable` corner radius is given in pixels, not dp.
            radiusDrawable.SetCornerRadius(7);
            radiusDrawable.SetColor(new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.colorButton)));
            searchViewLayout.Background = radiusDrawable;

            var searchViewIcon = _searchView.FindViewById<ImageView>(Resource.Id.search_button);
            searchViewIcon.SetColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.colorTextBright)));

            var searchViewText = (Android.Support.V7.Widget.SearchView.SearchAutoComplete)_searchView.FindViewById(Resource.Id.search_src_text);
            searchViewText.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.colorTextBright)));
            searchViewText.SetHintTextColor(Android.Graphics.Color.LightGray);

            var searchViewClose = _searchView.FindViewById<ImageView>(Resource.Id.search_close_btn);
            searchViewClose.SetColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.colorTextBright)));

            // A saved query is restored without resubmitting it, because `false` is passed. A
            // fresh screen instead focuses the field and forces the keyboard open.
            if (_searchViewQuery != string.Empty)
            {
                _searchView.SetQuery(_searchViewQuery, false);
            }
            else
            {
                _searchView.RequestFocus();
                var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            }
        }

        /// <summary>
        /// The toolbar is optional. Without it no support action bar is set, and `_toolBar` stays
        /// null for `SetSearchView`.
        /// </summary>
        private void SetToolbar(View view)
        {
            _toolBar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            if (_toolBar != null)
            {
                ((AppCompatActivity)Activity).SetSupportActionBar(_toolBar);
                ((AppCompatActivity)Activity).SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        private void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.SearchList_RecyclerView);
            _layoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);

            // The adapter gets the fragment itself, so it can read the search state directly
            // rather than through copies.
            _adapter = new ClaimsSearchListAdapter(Activity, this);
            _recyclerView.SetAdapter(_adapter);
        }

        /// <summary>
        /// Applies a finished search. It swaps in the new items, ends the searching state, and
        /// records whether the result was empty, all before notifying the adapter.
        /// </summary>
        private void LoadSearchResultList(SearchResultList searchResultList)
        {
            _searchResultList.Items.Clear();
            _searchResultList.Items = searchResultList.Items;

            _isSearchingData = false;
            _noResults = _searchResultList.Items.Count == 0;

            // The rows go from the single loading row to one row per group, or to the single
            // no-results row, so every row is bound again.
            _adapter.NotifyDataSetChanged();
        }

        private bool HasCameraHardware(Context context)
        {
            // `FeatureCameraAny` counts a camera facing in any direction, so front-only devices
            // also get the barcode action.
            return context.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCameraAny);
        }
        #endregion
    }
}
