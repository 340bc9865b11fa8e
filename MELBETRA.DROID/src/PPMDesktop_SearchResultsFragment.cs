/*
 * Shows paged search results for prepaid maintenance agreements in a RecyclerView, starting from
 * an XML-serialized SearchResultList passed in the activity intent. The fragment owns the list and
 * the paging state (_searchResultList, _pageNumber, _isLoadingData), and the nested adapter reads
 * those fields directly to decide the row count and each row's type. A scroll listener calls
 * RefreshData once the last row is on screen and the last page came back full. The next page is
 * appended on the UI thread and the adapter is told to redraw. Tapping an agreement row serializes
 * that agreement back to XML and opens the details activity with it.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;

using MELBETRA.PortableLibrary;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.V4.Widget;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;

namespace MELBETRA.DROID
{
    public class PPMDesktop_SearchResultsFragment : Fragment
    {
        private SearchResultList _searchResultList;

        /// <summary>
        /// Page size. The paging checks compare the list length against multiples of it; for
        /// example, two full pages hold 40 items.
        /// </summary>
        int MAX_CELL_COUNT = 20;

        RecyclerView _recyclerView;
        RecyclerView.LayoutManager _layoutManager;
        SearchResultsListAdapter _adapter;
        RecyclerViewOnScrollListener _scrollListener;

        /// <summary>
        /// Set while a page request is pending so that repeated scroll callbacks don't start a
        /// second request. It is cleared on both success and failure.
        /// </summary>
        bool _isLoadingData;

        /// <summary>
        /// Number of the next page to request. The adapter also reads it to decide whether a
        /// loading row follows the items.
        /// </summary>
        int _pageNumber;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Retrieve xml from intent bundle
            SetSearchResultList();

            // The list from the intent counts as page 1, so the first scroll fetch asks for page 2
            // and needs exactly 20 items already loaded.
            _pageNumber = 2;
            _isLoadingData = false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.PPMDesktop_SearchResultsFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Refresh the layout
            SetRecyclerView(view);

        }

        private void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.PPMDesktop_SearchResultsFragment_RecyclerView);

            // Must be a LinearLayoutManager, because the scroll callback casts to it to call
            // FindFirstVisibleItemPosition.
            _layoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);

            _adapter = new SearchResultsListAdapter(this);
            _recyclerView.SetAdapter(_adapter);

            // The adapter has already subtracted the header row, so e is an index into
            // _searchResultList.Items.
            _adapter.ItemClick += (sender, e) => ShowDetails(e);

            _scrollListener = new RecyclerViewOnScrollListener(Activity, () => {

                int visibleItemCount = _recyclerView.ChildCount;
                int totalItemCount = _recyclerView.GetAdapter().ItemCount;
                int pastVisibleItems = ((LinearLayoutManager)_layoutManager).FindFirstVisibleItemPosition();

                // True once the last adapter row is on screen. For example, 8 attached children
                // starting at position 14 reach 22 rows, which is 22 >= 22.
                if ((visibleItemCount + pastVisibleItems) >= totalItemCount)
                {
                    // Fetch only if every page so far came back full and no request is pending;
                    // with _pageNumber 3 that means exactly 40 items. After a short page, such as
                    // 27 items with _pageNumber 3, the test fails and no further page is fetched.
                    if (_searchResultList.Items.Count == (_pageNumber - 1) * MAX_CELL_COUNT && !_isLoadingData)
                    {
                        RefreshData();
                    }

                }
            });
            _recyclerView.AddOnScrollListener(_scrollListener);
        }

        private void SetSearchResultList()
        {
            // A missing or malformed extra makes deserialization throw, and the catch then falls
            // back to an empty list.
            string searchResultListXml = Activity.Intent.GetStringExtra("SEARCH_RESULT_LIST_XML");

            XmlSerializer searchResultListSerializer = new XmlSerializer(typeof(SearchResultList));
            try
            {
                _searchResultList = (SearchResultList)searchResultListSerializer.Deserialize(new StringReader(searchResultListXml));

            }
            catch (Exception)
            {
                _searchResultList = new SearchResultList();
            }

        }

        /// <summary>
        /// Runs on the UI thread, through the continuation scheduled in RefreshData.
        /// </summary>
        private void LoadSearchResultList(SearchResultList searchResultList)
        {
            // Only results with the same search field as the first stored item are kept.
            _searchResultList.Items.AddRange(
                searchResultList.Items.Where(x => x.SearchCriteria.FieldName == _searchResultList.Items[0].SearchCriteria.FieldName).ToList()
                );

            _isLoadingData = false;
            // Advancing the page after the append keeps the full-page test in step. For example,
            // 20 items plus 20 new gives 40, which matches (3 - 1) * 20.
            _pageNumber++;

            // The new rows go where the loading row was, which stays only after a full page.
            _adapter.NotifyDataSetChanged();
        }

        private void RefreshData()
        {
            _isLoadingData = true;

            // Reuses the first stored item's criteria so that every page repeats the original
            // search. The continuation is scheduled on the captured synchronization context, so
            // the list and adapter are only touched from the UI thread.
            eBusinessManager.SearchAgreementsWithPrePaidMaintenance_ByValue(
                _pageNumber,
                _searchResultList.Items[0].SearchCriteria,
                new System.Threading.CancellationTokenSource())
                .ContinueWith(
                    (arg) =>
                    {
                        // A failed fetch ends the load too, so scrolling asks for the page again.
                        if (arg.Exception == null)
                        {
                            LoadSearchResultList(arg.Result);
                        }
                        else
                        {
                            _isLoadingData = false;
                            // The fragment may have been detached by the time the request ends,
                            // leaving Activity null. In that case the error is not reported.
                            if (Activity != null)
                                ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                        }
                    },
                    System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

        }

        private void ShowDetails(int position)
        {
            // Pass on the chosen Search Result to the details page
            var detailsIntent = new Intent();
            XmlSerializer agreementSerializer = new XmlSerializer(typeof(Agreement));
            String agreementXml;
            using (var stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    agreementSerializer.Serialize(writer, _searchResultList.Items[position].Agreement);
                    agreementXml = stringWriter.ToString();
                }
            }

            detailsIntent.SetClass(Activity, typeof(PPMDesktop_DetailsActivity));
            // The details activity gets the agreement as XML under AGREEMENT_XML, the same way
            // this fragment receives its list.
            detailsIntent.PutExtra("AGREEMENT_XML", agreementXml);
            StartActivity(detailsIntent);
        }

        #region Utility CLasses

        /// <summary>
        /// Lays rows out as a header at position 0, one row per item at positions 1 to Count, and
        /// an optional loading row at Count + 1. It holds no data of its own and reads the
        /// fragment's fields on every call.
        /// </summary>
        public class SearchResultsListAdapter : RecyclerView.Adapter
        {

            private const int VIEW_HEADER = 0;
            private const int VIEW_PPM = 1;
            private const int VIEW_LOADING = 2;
            public event EventHandler<int> ItemClick;

            PPMDesktop_SearchResultsFragment _fragment;

            public SearchResultsListAdapter(PPMDesktop_SearchResultsFragment fragment)
            {
                _fragment = fragment;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder holder;

                if (viewType == VIEW_HEADER)
                {
                    View itemView = LayoutInflater.From(parent.Context).
                            Inflate(Resource.Layout.PPMDesktop_Search_ResultsHeaderViewHolder, parent, false);

                    holder = new Search_ResultsHeaderViewHolder(itemView);
                }
                else if (viewType == VIEW_LOADING)
                {
                    View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.PPMDesktop_General_LoadingViewHolder, parent, false);

                    holder = new General_LoadingViewHolder(itemView);
                }
                else
                {
                    View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.PPMDesktop_PPM_AgreementViewHolder, parent, false);

                    // Passing OnItemClick lets the holder report its adapter position, which is
                    // converted to an item index before the event is raised.
                    holder = new PPM_AgreementViewHolder(itemView, OnItemClick);
                }

                return holder;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                SearchResultList searchResultList = _fragment._searchResultList;
                int maxCellCount = _fragment.MAX_CELL_COUNT;

                // Compares exact runtime types, so each holder class must match the one created
                // for its view type.
                if (holder.GetType() == typeof(Search_ResultsHeaderViewHolder))
                {
                    var viewHolder = holder as Search_ResultsHeaderViewHolder;

                    // Counts of 20 or more show as "20+", so the header text stops at the page
                    // size.
                    string itemCount = (searchResultList.Items.Count >= maxCellCount) ? "20+" : searchResultList.Items.Count.ToString();

                    viewHolder.ItemView.SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.fuelorange_ligher)));

                    viewHolder.searchResultsTextView.Text =
                        $"Showing {itemCount} {searchResultList.Items[0].SearchCriteria.FieldName} matching \"{searchResultList.Items[0].SearchCriteria.FieldValue}\"";

                }
                else if (holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    var viewHolder = holder as General_LoadingViewHolder;

                    viewHolder.progressBar.Indeterminate = true;

                }
                else if (holder.GetType() == typeof(PPM_AgreementViewHolder))
                {
                    var viewHolder = holder as PPM_AgreementViewHolder;

                    // Subtracting 1 skips the header row, so position 1 shows item 0.
                    var agreement = searchResultList.Items[position - 1].Agreement;

                    viewHolder.ItemView.SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.primarybluedark)));

                    viewHolder.customerNameTextView.Text = agreement.Customer.FullName.Trim();
                    viewHolder.agreementNumberTextView.Text = agreement.Contract.AgreementNumber;
                    viewHolder.productNameTextView.Text = agreement.Contract.ProductName;

                    // Colors and strike-through are reset on every bind because RecyclerView
                    // reuses holders. Without this, a holder last used for a cancelled or expired
                    // row would keep that styling.
                    viewHolder.customerNameTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.primaryblue_white));
                    viewHolder.agreementNumberTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.secondaryblue_white));
                    viewHolder.productNameTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.secondaryblue_white));

                    viewHolder.customerNameTextView.PaintFlags &= ~PaintFlags.StrikeThruText;
                    // Copies the customer view's flags, minus strike-through, onto the other two
                    // views.
                    viewHolder.agreementNumberTextView.PaintFlags = viewHolder.customerNameTextView.PaintFlags & ~PaintFlags.StrikeThruText;
                    viewHolder.productNameTextView.PaintFlags = viewHolder.customerNameTextView.PaintFlags & ~PaintFlags.StrikeThruText;

                    // Cancelled agreement
                    if (agreement.Contract.ContractStatus == "Cancelled")
                    {
                        // Assigning rather than combining replaces any other paint flags on these
                        // views with strike-through alone.
                        viewHolder.customerNameTextView.PaintFlags = PaintFlags.StrikeThruText;
                        viewHolder.agreementNumberTextView.PaintFlags = PaintFlags.StrikeThruText;
                        viewHolder.productNameTextView.PaintFlags = PaintFlags.StrikeThruText;
                    }
                    else
                    {
                        // Expired, non-cancelled agreements turn light gray and skip the
                        // redemption check.
                        if (General.ConvertStringToDateTime(agreement.Contract.ExpirationDate) < DateTime.Now)
                        {
                            viewHolder.customerNameTextView.SetTextColor(Android.Graphics.Color.LightGray);
                            viewHolder.agreementNumberTextView.SetTextColor(Android.Graphics.Color.LightGray);
                            viewHolder.productNameTextView.SetTextColor(Android.Graphics.Color.LightGray);
                        }
                        else
                        {
                            bool hasRecentMaintenance = false;

                            // Any redemption dated within the last 90 days from now turns the row
                            // orange. Otherwise the default blue colors set above remain.
                            foreach (PPMRedemption ppmRedemption in agreement.PPMRedemptions)
                            {
                                if (ppmRedemption.DateRedeemed >= DateTime.Now.AddDays(-90))
                                {
                                    hasRecentMaintenance = true;
                                    break;
                                }
                            }

                            if (hasRecentMaintenance)
                            {
                                viewHolder.customerNameTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.primaryorange_white));
                                viewHolder.agreementNumberTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.primaryorange_white));
                                viewHolder.productNameTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.primaryorange_white));
                            }

                        }

                    }

                }

            }

            // Determine the types of view that will be used in the recyclerview
            public override int GetItemViewType(int position)
            {
                SearchResultList searchResultList = _fragment._searchResultList;
                int pageNumber = _fragment._pageNumber;
                int maxCellCount = _fragment.MAX_CELL_COUNT;

                if (position == 0)
                {
                    return VIEW_HEADER;
                }
                else if (position == searchResultList.Items.Count + 1
                    && (
                        pageNumber == 1 ||
                        (pageNumber > 1 && searchResultList.Items.Count == (pageNumber - 1) * maxCellCount)
                        )
                    )
                {
                    // Example with _pageNumber 2: 20 items give a loading row at position 21. With
                    // 13 items there is none, because 13 is not 20 and the page number is not 1.
                    return VIEW_LOADING; // Return a progress bar
                }
                else
                {
                    return VIEW_PPM;
                }
            }

            public override int ItemCount
            {
                get
                {

                    SearchResultList searchResultList = _fragment._searchResultList;
                    int pageNumber = _fragment._pageNumber;
                    int maxCellCount = _fragment.MAX_CELL_COUNT;

                    // A list below the full-page mark gets only the header, while one at the mark
                    // gets the header plus a loading row. With _pageNumber 2, 20 items give 22
                    // rows and 13 items give 14.
                    if (searchResultList.Items.Count < (pageNumber - 1) * maxCellCount)
                    {
                        return searchResultList.Items.Count + 1;
                    }
                    else
                    {
                        return searchResultList.Items.Count + 2;
                    }

                }
            }

            private void OnItemClick(int position)
            {
                // Subtracts the header row so subscribers get an index into the item list.
                ItemClick(this, position - 1);
            }

        }

        #endregion
    }

}
