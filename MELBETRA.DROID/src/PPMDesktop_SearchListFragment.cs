/*
 * Runs an agreement search from a toolbar SearchView, with the query typed or filled in from a
 * barcode scan, and shows the results in a RecyclerView grouped by the field each result matched.
 * The fragment fields _isSearchingData, _noResults and _searchResultList are the shared state: a
 * submit sets the loading flag, the continuation of the search task fills the list or clears the
 * flag, and PPMSearchListAdapter reads all three to choose between one status row (loading, no
 * results or empty-search prompt) and one row per distinct field name. Each group row hosts a
 * nested RecyclerView driven by ResultsListAdapter, which shows a header and at most three
 * agreements. Tapping an agreement serializes it to XML for a details activity, and tapping the
 * header serializes the whole group for a results activity. OnViewCreated must run before the
 * options-menu callbacks, because SetSearchView reads both _toolBar and _adapter.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MELBETRA.DROID.Controls;
using MELBETRA.PortableLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Fragment that owns the search box, the outer results list and the search state that both
    /// nested adapter classes read.
    /// </summary>
    public class PPMDesktop_SearchListFragment : Fragment
    {
        /// <summary>
        /// The adapter reads this object at bind time. The object is created once in OnCreate, and
        /// only its Items list is replaced when a search completes.
        /// </summary>
        SearchResultList _searchResultList;
        Android.Support.V7.Widget.Toolbar _toolBar;
        Android.Support.V7.Widget.SearchView _searchView;
        Android.Support.V7.Widget.RecyclerView _recyclerView;
        Android.Support.V7.Widget.RecyclerView.LayoutManager _layoutManager;
        PPMSearchListAdapter _adapter;

        /// <summary>
        /// Belongs to the most recent search and is replaced on every submit. The previous one is
        /// cancelled only while a search is still marked as running.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True from a submit until the search returns or fails. While it is set, the outer list
        /// shows a single loading row whatever results it holds.
        /// </summary>
        bool _isSearchingData;
        /// <summary>
        /// Set only after a completed search that returned zero items. It separates the "no
        /// results" row from the initial empty-search prompt.
        /// </summary>
        bool _noResults;
        /// <summary>
        /// The trimmed last submitted query. SetSearchView puts it back into the search view each
        /// time the menu is prepared; when it is empty, the field is focused and the keyboard is
        /// shown instead.
        /// </summary>
        string _searchViewQuery;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Initialized in OnCreate rather than with the view, so the results and query persist
            // if the fragment's view is destroyed and recreated.
            _searchResultList = new SearchResultList();
            _isSearchingData = false;
            _noResults = false;
            _searchViewQuery = String.Empty;
            // Without this, OnCreateOptionsMenu and OnPrepareOptionsMenu are never called for the
            // fragment, so _searchView is never assigned and no query listener is attached.
            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
                                          Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.PPMDesktop_SearchListFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The toolbar is set up first so the options menu, and with it the search view, is
            // hosted on it. SetSearchView later sizes the search view from _toolBar.Width.
            SetToolbar(view);
            SetRecyclerView(view);
        }

        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Request code 0 is the one passed to StartActivityForResult for the scanner.
            // Cancelled scans, and scans with any other result, are ignored.
            if (requestCode == 0 && resultCode == Result.Ok)
            {
                string barcode = data.Extras.GetString("SCANNED_BARCODE");
                if(barcode != String.Empty)
                {
                    // Passing submit=true sends the barcode through OnQueryTextSubmit, so it is
                    // searched exactly like a typed query, including cancellation of a running
                    // search.
                    _searchView.SetQuery(barcode, true);
                    _adapter.NotifyDataSetChanged();
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.ppmdesktopsearchlist_barcode_menu, menu);
            IMenuItem searchItem = menu.FindItem(Resource.Id.action_search);
            // Expanding the action view makes the search field appear open without the user
            // tapping the search icon first.
            searchItem.ExpandActionView();

            IMenuItem scanItem = menu.FindItem(Resource.Id.action_scan);
            scanItem.SetVisible(HasCameraHardware(this.Activity)); // Allow barcode scanner only when the device has a camera.

            // Stored for SetSearchView, which runs during OnPrepareOptionsMenu, and for
            // OnActivityResult, which sets scanned barcodes on it.
            _searchView = (Android.Support.V7.Widget.SearchView)searchItem.ActionView;
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);
            // Runs every time the menu is prepared, so the listener and styling are applied again
            // and the stored query is restored each time.
            SetSearchView();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Hides the soft keyboard before any menu action, whether that action opens the
            // scanner or goes back.
            if(this.Activity.CurrentFocus != null)
            {
                InputMethodManager imm = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(this.Activity.CurrentFocus.WindowToken, 0);
            }

            int id = item.ItemId;
            switch (id)
            {
                case Resource.Id.action_scan:

                    // The scanner activity is started explicitly by class. Its AutoFocus and
                    // UseFlash extras set the capture options, and its result comes back with a
                    // SCANNED_BARCODE extra.
                    Intent barcodeIntent = new Intent();

                    // Use VisionBarcodeCaptureActivity
                    barcodeIntent.SetClass(this.Activity, typeof(Vision_BarcodeCaptureActivity));
                    barcodeIntent.PutExtra("AutoFocus", true);
                    barcodeIntent.PutExtra("UseFlash", false);

                    // Request code 0 is what OnActivityResult checks before reading the barcode.
                    StartActivityForResult(barcodeIntent, 0);

                    break; 

                // Every item other than scan, including the home/up arrow enabled in SetToolbar,
                // acts as a back press.
                default:
                    this.Activity.OnBackPressed();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        void SetSearchView()
        {
            _searchView.QueryHint = "Search Agreements";
            _searchView.SetIconifiedByDefault(false);
            // Submit handler flow: drop focus and the keyboard, cancel any running search, switch
            // the list to its loading row, then start the asynchronous search and handle its
            // result on the UI thread.
            _searchView.SetOnQueryTextListener(new SearchQueryTextListener(this.Activity, (query) =>
            {
                _searchView.ClearFocus();
                InputMethodManager imm = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(_searchView.WindowToken, 0);

                // _cancellationTokenSource is first assigned on the first submit, and
                // _isSearchingData can only be true after that, so Cancel is never reached before
                // a source exists.
                if (_isSearchingData)
                    _cancellationTokenSource.Cancel();

                _isSearchingData = true;
                // Redraws the list as the single loading row before the request starts.
                _adapter.NotifyDataSetChanged();
                _searchViewQuery = query.Trim();

                // The token is copied to a local so the continuation checks its own search's
                // token, not whichever source the field holds when the result arrives.
                _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                CancellationToken cancellationToken = _cancellationTokenSource.Token;
                // The continuation is scheduled on the UI thread's context because
                // LoadSearchResultList touches the adapter and views. A search replaced by a newer
                // one leaves the list and the loading row to that search.
                eBusinessManager.SearchAgreementsWithPrePaidMaintenance_ByValue(1, new SearchCriteria() { FieldName = "", FieldValue = query.Trim() }, _cancellationTokenSource)
                    .ContinueWith((arg) =>
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return;
                        // On success, the result replaces the list. On failure, the loading state
                        // is cleared and the list redrawn, and arg.Exception is an
                        // AggregateException whose InnerException is reported.
                        if (arg.Exception == null)
                        {
                            LoadSearchResultList(arg.Result);
                        }
                        else
                        {
                            _isSearchingData = false;
                            _adapter.NotifyDataSetChanged();
                            // Activity is null once the fragment has been detached, so the error
                            // is reported only while a host activity exists.
                            if (Activity != null)
                                ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());

            }));
            // The cap is read from the toolbar's current width. For example, a 1000-pixel toolbar
            // gives a maximum search width of 700 pixels.
            _searchView.MaxWidth = (int)(_toolBar.Width * 0.7);
            // These lookups use the support SearchView's internal child ids to restyle its edit
            // frame, search icon, text field and close button.
            LinearLayout searchEditFrame = _searchView.FindViewById<LinearLayout>(Resource.Id.search_edit_frame);
            GradientDrawable gradientDrawable = new GradientDrawable();
            gradientDrawable.SetCornerRadius(7f);
            gradientDrawable.SetColor(new Android.Graphics.Color(ContextCompat.GetColor(this.Activity, Resource.Color.heather)));
            searchEditFrame.Background = gradientDrawable;

            ImageView searchMagIcon = _searchView.FindViewById<ImageView>(Resource.Id.search_mag_icon);
            searchMagIcon.SetColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(this.Activity, Resource.Color.eggplant)));
            Android.Support.V7.Widget.SearchView.SearchAutoComplete searchAutoCompleteTextView = _searchView.FindViewById<Android.Support.V7.Widget.SearchView.SearchAutoComplete>(Resource.Id.search_src_text);
            searchAutoCompleteTextView.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this.Activity, Resource.Color.eggplant)));
            searchAutoCompleteTextView.SetHintTextColor(Android.Graphics.Color.LightGray);
            ImageView searchCloseButton = _searchView.FindViewById<ImageView>(Resource.Id.search_close_btn);
            searchCloseButton.SetColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(this.Activity, Resource.Color.eggplant)));

            // A non-empty stored query is shown again without resubmitting (submit=false), so
            // preparing the menu does not start a new search.
            if (_searchViewQuery != String.Empty)
                _searchView.SetQuery(_searchViewQuery, false);
            else
            {
                // Form Loading only (no query passed)
                _searchView.RequestFocus();
                InputMethodManager imm = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                // Forced show is used because the soft keyboard would not otherwise open for a
                // field that was only focused programmatically.
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            }
        }

        void SetToolbar(View view)
        {
            // A layout without a toolbar skips the action-bar setup. The host activity must be an
            // AppCompatActivity, or the casts below throw.
            _toolBar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            if (_toolBar != null)
            {
                ((Android.Support.V7.App.AppCompatActivity)this.Activity).SetSupportActionBar(_toolBar);
                ((Android.Support.V7.App.AppCompatActivity)this.Activity).SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.recyclerview);
            // The outer list is vertical, with one row per result group or per status message.
            _layoutManager = new Android.Support.V7.Widget.LinearLayoutManager(this.Activity);
            _recyclerView.SetLayoutManager(_layoutManager);

            // The adapter is given the fragment so it can read the private search state directly
            // on each count, type and bind call.
            _adapter = new PPMSearchListAdapter(this.Activity, this);
            _recyclerView.SetAdapter(_adapter);
        }

        /// <summary>
        /// Called on the UI thread from the search continuation once a search completes without
        /// cancellation.
        /// </summary>
        void LoadSearchResultList(SearchResultList searchResultList)
        {
            // Copy values
            _searchResultList.Items.Clear();
            // The fragment's list now references the Items list from the result, not a copy. The
            // Clear above empties the previous Items list first.
            _searchResultList.Items = searchResultList.Items;
            _isSearchingData = false;
            // An empty result sets _noResults, so the single status row becomes "no results"
            // rather than the empty-search prompt.
            _noResults = _searchResultList.Items.Count == 0;            

            // The loading row becomes one row per distinct field name (results in Customers, VINs
            // and Customers again give 2 rows), or the "no results" row.
            _adapter.NotifyDataSetChanged();
        }

        bool HasCameraHardware(Context context)
        {
            // FeatureCameraAny is true for a front or a back camera, so the scan item is shown on
            // devices that have either.
            return context.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCameraAny);
        }


        /// <summary>
        /// Adapts the SearchView listener interface to a delegate. Only submits call the delegate;
        /// text changes are ignored but still reported as handled.
        /// </summary>
        public class SearchQueryTextListener : Java.Lang.Object, Android.Support.V7.Widget.SearchView.IOnQueryTextListener
        {
            Action<string> onQueryTextSubmit;

            public SearchQueryTextListener(Context context, Action<string> OnQueryTextSubmitAction)
            {
                onQueryTextSubmit = OnQueryTextSubmitAction;
            }

            public bool OnQueryTextChange(string newText)
            {
                return true;
            }

            public bool OnQueryTextSubmit(string query)
            {
                onQueryTextSubmit(query);

                // Returning true tells the SearchView the submit was handled, so it does not
                // perform its own default search action.
                return true;
            }
        }


        /// <summary>
        /// Outer adapter. Its rows are either one status row or one group row per distinct matched
        /// field name, and all of them are computed from the fragment's state each time they are
        /// requested.
        /// </summary>
        public class PPMSearchListAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
        {
            /// <summary>
            /// View type ids returned by GetItemViewType and matched in OnCreateViewHolder to
            /// choose the layout and holder.
            /// </summary>
            const int VIEW_CUSTOMER_LIST = 0;
            const int VIEW_AGREEMENT_LIST = 1;
            const int VIEW_VIN_LIST = 2;
            const int VIEW_CARD_LIST = 3;
            const int VIEW_LOADING = 4;
            const int VIEW_NO_RESULTS = 5;
            const int VIEW_EMPTY_SEARCH = 6;

            /// <summary>
            /// Compared exactly against SearchCriteria.FieldName in the results; a result only
            /// joins a group when its field name matches one of these strings.
            /// </summary>
            const string CUSTOMER_FIELDNAME = "Customers";
            const string AGREEMENT_NUMBER_FIELDNAME = "Agreement Numbers";
            const string VIN_FIELDNAME = "VINs";
            const string CARD_NUMBER_FIELDNAME = "Card Numbers";

            PPMDesktop_SearchListFragment _fragment;
            Context _context;

            public PPMSearchListAdapter(Context context, PPMDesktop_SearchListFragment fragment)
            {
                _context = context;
                _fragment = fragment;
            }


            public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder;

                if(viewType == VIEW_CUSTOMER_LIST)
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.RecyclerView_DividerCell, parent, false);
                    viewHolder = new Search_CustomerListViewHolder(itemView);
                }
                else if(viewType == VIEW_AGREEMENT_LIST)
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.RecyclerView_DividerCell, parent, false);
                    viewHolder = new Search_AgreementListViewHolder(itemView);
                }
                else if(viewType == VIEW_VIN_LIST)
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.RecyclerView_DividerCell, parent, false);
                    viewHolder = new Search_VinListViewHolder(itemView);
                }
                else if(viewType == VIEW_CARD_LIST)
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.RecyclerView_DividerCell, parent, false);
                    viewHolder = new Search_CardListViewHolder(itemView);
                }
                else if (viewType == VIEW_LOADING) {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.RecyclerView_LoadingCell, parent, false);
                    // The loading row is sized to the list's full height, so it fills the whole
                    // results area while a search runs.
                    itemView.LayoutParameters.Height = parent.Height;
                    viewHolder = new General_LoadingViewHolder(itemView);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.NoResultsCell, parent, false);
                    viewHolder = new General_NoResultsViewHolder(itemView);
                }
                else
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PPMDesktop_LatestSearchListFragment, parent, false);
                    viewHolder = new Search_EmptySearchViewHolder(itemView);
                }
                return viewHolder;
            }

            public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
            {
                // The current list is read at bind time, so a redraw after LoadSearchResultList
                // shows the new results.
                SearchResultList searchResultList = _fragment._searchResultList;

                // Exact type comparison is used, so a subclass of one of these holders would match
                // no branch and be left unbound.
                if(holder.GetType() == typeof(Search_CustomerListViewHolder))
                {
                    Search_CustomerListViewHolder viewHolder = holder as Search_CustomerListViewHolder;
                    // Every bind creates a new layout manager and nested adapter over a freshly
                    // filtered list, so a recycled group row never keeps another group's data.
                    Android.Support.V7.Widget.RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    viewHolder.recyclerView.SetLayoutManager(layoutManager);

                    // This filtered list is what both click handlers capture. ItemClick passes an
                    // index into it, and HeaderClick sends all of it.
                    List<SearchResult> searchResults = searchResultList.Items.Where(x => x.SearchCriteria.FieldName == CUSTOMER_FIELDNAME).ToList();
                    ResultsListAdapter resultsListAdapter = new ResultsListAdapter(_context, searchResults, "Matching Customers");
                    resultsListAdapter.ItemClick += (sender, e) => ShowDetails(searchResults, e);
                    resultsListAdapter.HeaderClick += (d, e) => ShowMoreResults(searchResults);
                    viewHolder.recyclerView.SetAdapter(resultsListAdapter);
                    resultsListAdapter.NotifyDataSetChanged();
                }
                else if(holder.GetType() == typeof(Search_AgreementListViewHolder))
                {
                    Search_AgreementListViewHolder viewHolder = holder as Search_AgreementListViewHolder;
                    Android.Support.V7.Widget.RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    viewHolder.recyclerView.SetLayoutManager(layoutManager);

                    List<SearchResult> searchResults = searchResultList.Items.Where(x => x.SearchCriteria.FieldName == AGREEMENT_NUMBER_FIELDNAME).ToList();
                    ResultsListAdapter resultsListAdapter = new ResultsListAdapter(_context, searchResults, "Matching Agreement Numbers");
                    resultsListAdapter.ItemClick += (sender, e) => ShowDetails(searchResults, e);
                    resultsListAdapter.HeaderClick += (d, e) => ShowMoreResults(searchResults);
                    viewHolder.recyclerView.SetAdapter(resultsListAdapter);
                    resultsListAdapter.NotifyDataSetChanged();
                }
                else if (holder.GetType() == typeof(Search_VinListViewHolder))
                {
                    Search_VinListViewHolder viewHolder = holder as Search_VinListViewHolder;
                    Android.Support.V7.Widget.RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    viewHolder.recyclerView.SetLayoutManager(layoutManager);

                    List<SearchResult> searchResults = searchResultList.Items.Where(x => x.SearchCriteria.FieldName == VIN_FIELDNAME).ToList();
                    ResultsListAdapter resultsListAdapter = new ResultsListAdapter(_context, searchResults, "Matching VINs");
                    resultsListAdapter.ItemClick += (sender, e) => ShowDetails(searchResults, e);
                    resultsListAdapter.HeaderClick += (d, e) => ShowMoreResults(searchResults);
                    viewHolder.recyclerView.SetAdapter(resultsListAdapter);
                    resultsListAdapter.NotifyDataSetChanged();
                }
                else if(holder.GetType() == typeof(Search_CardListViewHolder))
                {
                    Search_CardListViewHolder viewHolder = holder as Search_CardListViewHolder;
                    Android.Support.V7.Widget.RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(_context);
                    viewHolder.recyclerView.SetLayoutManager(layoutManager);

                    List<SearchResult> searchResults = searchResultList.Items.Where(x => x.SearchCriteria.FieldName == CARD_NUMBER_FIELDNAME).ToList();
                    ResultsListAdapter resultsListAdapter = new ResultsListAdapter(_context, searchResults, "MATCHING CARD NUMBERS");
                    resultsListAdapter.ItemClick += (sender, e) => ShowDetails(searchResults, e);
                    resultsListAdapter.HeaderClick += (d, e) => ShowMoreResults(searchResults);
                    viewHolder.recyclerView.SetAdapter(resultsListAdapter);
                    resultsListAdapter.NotifyDataSetChanged();
                }
                else if(holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    General_LoadingViewHolder viewHolder = holder as General_LoadingViewHolder;
                    // Only the progress bar is set; General_NoResultsViewHolder has no binding
                    // branch, so its row shows the layout as inflated.
                    viewHolder.progressBar.Indeterminate = true;             
                }
                else if (holder.GetType() == typeof(Search_EmptySearchViewHolder))
                {
                    Search_EmptySearchViewHolder viewHolder = holder as Search_EmptySearchViewHolder;
                    viewHolder.messageTextView.Text = "Customer Name / VIN / Agreement Number\nor Maintenance Card Number";
                }
            }

            /// <summary>
            /// When results are present, position indexes the distinct field-name list, built the
            /// same way as in ItemCount, so positions stay in range. Otherwise the one row's type
            /// follows the flags, with loading taking priority over no results.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                bool isSearchingData = _fragment._isSearchingData;
                SearchResultList searchResultList = _fragment._searchResultList;
                bool noResults = _fragment._noResults;

                if(!isSearchingData && searchResultList.Items.Count > 0)
                {
                    // The distinct list is rebuilt on every call, and its length equals ItemCount
                    // in this state.
                    List<string> fieldNames = searchResultList.Items.Select(x => x.SearchCriteria.FieldName).Distinct().ToList();
                    switch (fieldNames[position])
                    {
                        case CUSTOMER_FIELDNAME:
                            return VIEW_CUSTOMER_LIST;
                        case AGREEMENT_NUMBER_FIELDNAME:
                            return VIEW_AGREEMENT_LIST;
                        case VIN_FIELDNAME:
                            return VIEW_VIN_LIST;
                        case CARD_NUMBER_FIELDNAME:
                            return VIEW_CARD_LIST;
                        default:
                            return VIEW_CUSTOMER_LIST; // Seldom happens
                    }
                }
                else
                {
                    if (isSearchingData)
                        return VIEW_LOADING;
                    else if (noResults)
                        return VIEW_NO_RESULTS;
                    else
                        return VIEW_EMPTY_SEARCH;
                }
            }

            /// <summary>
            /// While a search runs, or when there are no results, the count is 1 for the status
            /// row. Otherwise it is the number of distinct field names, so one row per group.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    bool isSearchingData = _fragment._isSearchingData;
                    SearchResultList searchResultList = _fragment._searchResultList;
                    bool noResults = _fragment._noResults;

                    if (!isSearchingData && searchResultList.Items.Count > 0)
                    {
                        return searchResultList.Items.Select(x => x.SearchCriteria.FieldName).Distinct().Count();
                    }
                    else
                    {
                        if (isSearchingData)
                            return 1;
                        else if (noResults)
                            return 1;
                        else
                            return 1;
                    }
                }
            }

            /// <summary>
            /// position is already an index into searchResults, because ResultsListAdapter
            /// subtracts the header before raising ItemClick. The agreement is passed as an XML
            /// string in the AGREEMENT_XML extra.
            /// </summary>
            void ShowDetails(List<SearchResult> searchResults, int position)
            {
                // Serialize to string
                Intent intent = new Intent();
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Agreement));
                string xmlString;
                using (StringWriter stringWriter = new StringWriter())
                {
                    using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(stringWriter))
                    {
                        xmlSerializer.Serialize(xmlWriter, searchResults[position].Agreement);
                        xmlString = stringWriter.ToString();
                    }
                }

                intent.SetClass(_context, typeof(PPMDesktop_DetailsActivity));
                intent.PutExtra("AGREEMENT_XML", xmlString);
                _context.StartActivity(intent);
            }

            /// <summary>
            /// Wraps the whole group, not just the rows shown, in a new SearchResultList. It is
            /// sent as XML in the SEARCH_RESULT_LIST_XML extra.
            /// </summary>
            void ShowMoreResults(List<SearchResult> searchResults)
            {
                SearchResultList searchResultList = new SearchResultList();
                searchResultList.Items = searchResults;

                // Serialize to string
                Intent intent = new Intent();
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SearchResultList));
                string xmlString;
                using (StringWriter stringWriter = new StringWriter())
                {
                    using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(stringWriter))
                    {
                        xmlSerializer.Serialize(xmlWriter, searchResultList);
                        xmlString = stringWriter.ToString();
                    }
                }

                intent.SetClass(_context, typeof(PPMDesktop_SearchResultsActivity));
                intent.PutExtra("SEARCH_RESULT_LIST_XML", xmlString);
                _context.StartActivity(intent);
            }

        }


        /// <summary>
        /// Nested adapter for one group. Position 0 is a header with the group title; positions 1
        /// to 3 show the first agreements of the group.
        /// </summary>
        public class ResultsListAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
        {
            /// <summary>
            /// Raised from the holders' click callbacks. ItemClick carries an index into the group
            /// list, and HeaderClick carries the header's adapter position.
            /// </summary>
            public event EventHandler<int> ItemClick;
            public event EventHandler<int> HeaderClick;

            const int VIEW_HEADER = 0;
            const int VIEW_PPM = 1;

            Context _context;
            SearchResultList _searchResultList;
            string _title;

            /// <summary>
            /// Stores the given list reference inside a new SearchResultList without copying the
            /// items.
            /// </summary>
            public ResultsListAdapter(Context context, List<SearchResult> searchResults, string title)
            {
                _searchResultList = new SearchResultList();
                _context = context;
                _searchResultList.Items = searchResults;
                _title = title;
            }


            public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder;

                if (viewType == VIEW_HEADER)
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.SearchHeader, parent, false);
                    viewHolder = new Search_HeaderViewHolder(itemView, OnHeaderClick);
                }
                else
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.AgreementListCell, parent, false);
                    viewHolder = new PPM_AgreementViewHolder(itemView, OnItemClick);
                }

                return viewHolder;
            }

            public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
            {
                if(holder.GetType() == typeof(Search_HeaderViewHolder))
                {
                    Search_HeaderViewHolder viewHolder = holder as Search_HeaderViewHolder;
                    viewHolder.headerTextView.Text = _title;
                    // With fewer than 4 results, every result already fits below the header, so
                    // the show-more control is hidden and the header cannot be clicked. For
                    // example, 3 results fill rows 1 to 3, while 4 results show 3 rows and enable
                    // show-more.
                    if(_searchResultList.Items.Count < 4)// Hide see more below arbitrary value
                    {
                        viewHolder.headerFrameLayout.Focusable = false;
                        viewHolder.headerFrameLayout.Clickable = false;
                        viewHolder.headerShowMoreButton.Visibility = ViewStates.Invisible;
                    }
                    else
                    {
                        viewHolder.headerFrameLayout.Focusable = true;
                        viewHolder.headerFrameLayout.Clickable = true;
                        viewHolder.headerShowMoreButton.Visibility = ViewStates.Visible;
                    }

                }
                else if(holder.GetType() == typeof(PPM_AgreementViewHolder))
                {
                    PPM_AgreementViewHolder viewHolder = holder as PPM_AgreementViewHolder;
                    // The subtraction skips the header row, so adapter position 1 maps to item 0.
                    Agreement agreement = _searchResultList.Items[position - 1].Agreement;

                    viewHolder.customerNameTextView.Text = agreement.Customer.FullName.Trim();
                    viewHolder.agreementNumberTextView.Text = agreement.Contract.AgreementNumber;
                    viewHolder.productNameTextView.Text = agreement.Contract.ProductName;

                    // The default colours and the cleared strike-through are applied first,
                    // because a recycled holder may still carry the styling of a previous
                    // agreement.
                    viewHolder.customerNameTextView.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.eggplant));
                    viewHolder.agreementNumberTextView.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.teal_ppm_planet));
                    viewHolder.productNameTextView.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.teal_ppm_planet));

                    viewHolder.customerNameTextView.PaintFlags = viewHolder.customerNameTextView.PaintFlags & ~PaintFlags.StrikeThruText;
                    viewHolder.agreementNumberTextView.PaintFlags = viewHolder.customerNameTextView.PaintFlags & ~PaintFlags.StrikeThruText;
                    viewHolder.productNameTextView.PaintFlags = viewHolder.customerNameTextView.PaintFlags & ~PaintFlags.StrikeThruText;

                    // The styling checks run in this order: a cancelled agreement is struck
                    // through; otherwise an expired one turns light grey; otherwise one with a
                    // redemption in the last 90 days turns red; otherwise the default colours
                    // stay.
                    if (agreement.Contract.ContractStatus == "Cancelled") {
                        viewHolder.customerNameTextView.PaintFlags = PaintFlags.StrikeThruText;
                        viewHolder.agreementNumberTextView.PaintFlags = PaintFlags.StrikeThruText;
                        viewHolder.productNameTextView.PaintFlags = PaintFlags.StrikeThruText;
                    }
                    else
                    {
                        // The string expiration date is converted and compared with the current
                        // local time.
                        if(General.ConvertStringToDateTime(agreement.Contract.ExpirationDate) < DateTime.Now)
                        {
                            viewHolder.customerNameTextView.SetTextColor(Color.LightGray);
                            viewHolder.agreementNumberTextView.SetTextColor(Color.LightGray);
                            viewHolder.productNameTextView.SetTextColor(Color.LightGray);
                        }
                        else
                        {
                            bool recentPrePaidMaintenance = false;
                            foreach (var redemption in agreement.PPMRedemptions)
                            {
                                // The cutoff is 90 days before now. For example, a redemption 30
                                // days ago makes the row red, while one 120 days ago does not.
                                if (redemption.DateRedeemed >= DateTime.Now.AddDays(-90))
                                {
                                    recentPrePaidMaintenance = true;
                                    break;
                                }
                            }
                            if (recentPrePaidMaintenance)
                            {
                                viewHolder.customerNameTextView.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.red_ppm_planet));
                                viewHolder.agreementNumberTextView.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.red_ppm_planet));
                                viewHolder.productNameTextView.SetTextColor(ContextCompat.GetColorStateList(_context, Resource.Color.red_ppm_planet));
                            }
                        }
                    }
                }
            }

            public override int GetItemViewType(int position)
            {
                if (position == 0)
                    return VIEW_HEADER;
                else
                    return VIEW_PPM;
            }

            /// <summary>
            /// The count is the header plus the results, capped at 4 rows. For example, 2 results
            /// give 3 rows, and 10 results give 4 rows (the header and 3 agreements).
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    if(_searchResultList.Items.Count < 4)// Show arbitrary value
                        return _searchResultList.Items.Count + 1;
                    else
                        return 4;
                }
            }

            /// <summary>
            /// The holder reports its adapter position, so 1 is reduced to index 0 before ItemClick
            /// is raised.
            /// </summary>
            void OnItemClick(int position)
            {
                ItemClick(this, position - 1);
            }

            /// <summary>
            /// The header's position is passed through unchanged; the handler attached in
            /// PPMSearchListAdapter ignores it and sends the whole group.
            /// </summary>
            void OnHeaderClick(int position)
            {
                HeaderClick(this, position);
            }

        }

    }
}
