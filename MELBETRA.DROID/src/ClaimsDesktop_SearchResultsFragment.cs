/*
 * Shows a paged list of agreement search results. The first page arrives as XML in the hosting
 * activity's intent and is deserialized in OnCreate. The nested adapter reads the fragment's list,
 * page number and page size directly, and lays out a header row, one row per result, and possibly
 * a trailing loading row. Scrolling to the end calls RefreshData, which requests the next page
 * using the first result's search criteria. LoadSearchResultList then appends the results,
 * advances the page number and rebinds every row. Tapping a result serializes its agreement and
 * opens the details activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using MELBETRA.PortableLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Android.Support.V4.Content;
using Android.Util;
using Android.Content.Res;

namespace MELBETRA.DROID
{
	public class ClaimsDesktop_SearchResultsFragment : Android.App.Fragment
{
		/// <summary>
		/// Page size. A page that comes back with exactly this many results is taken to mean
		/// another page may exist.
		/// </summary>
		private int MAX_CELL_COUNT = 20;
		SearchResultList _searchResultList;
		RecyclerView _recyclerView;
		RecyclerView.LayoutManager _layoutManager;
		SearchResultsListAdapter _adapter;
		RecyclerViewOnScrollListener _scrollListener;
		Boolean _isLoadingData;
		/// <summary>
		/// The page to request next. It starts at 2 because page 1 came in with the intent. The
		/// check Items.Count == (_pageNumber - 1) * MAX_CELL_COUNT holds only while every loaded
		/// page was full.
		/// </summary>
		int _pageNumber;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetSearchResultList();
			_pageNumber = 2;
			_isLoadingData = false;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.claimsdesktop_search_results_list, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			SetRecyclerView(view);
		}

		private void SetRecyclerView(View view)
		{
			_recyclerView = view.FindViewById<RecyclerView>(Resource.Id.searchResults_list);
			_layoutManager = new LinearLayoutManager(Activity);
			_recyclerView.SetLayoutManager(_layoutManager);

			_adapter = new SearchResultsListAdapter(this);
			_adapter.ItemClick += (sender, e) =>
			{
				ShowDetails(e);
			};
			_recyclerView.SetAdapter(_adapter);

			_scrollListener = new RecyclerViewOnScrollListener(Activity, () =>
			{
				int visibleItemCount = _recyclerView.ChildCount;
				int itemCount = _recyclerView.GetAdapter().ItemCount;
				int firstVisibleItem = ((LinearLayoutManager)_layoutManager).FindFirstVisibleItemPosition();

				// True once the last adapter row is on screen.
				if (visibleItemCount + firstVisibleItem >= itemCount)
				{
					// Loads more only if every page so far was full and no request is in flight.
					// For example, 20 results at page 2 gives 20 == 1*20, so it loads. 35 results
					// at page 3 gives 35 != 40, so it stops.
					if (_searchResultList.Items.Count == (_pageNumber - 1) * MAX_CELL_COUNT && _isLoadingData == false)
					{
						RefreshData();
					}
				}
			});
			_recyclerView.AddOnScrollListener(_scrollListener);
		}

		private void SetSearchResultList()
		{
			string searchResultListXml = Activity.Intent.GetStringExtra("SEARCH_RESULT_LIST_XML");

			XmlSerializer serializer = new XmlSerializer(typeof(SearchResultList));
			try
			{
				// Rejects any DTD and resolves no external resources while reading the extra.
				XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
				_searchResultList = (SearchResultList)serializer.Deserialize(XmlReader.Create(new StringReader(searchResultListXml), readerSettings));
			}
			catch (Exception)
			{
				// Any deserialization failure, including a missing extra, falls back to a new
				// empty list.
				_searchResultList = new SearchResultList();
			}
		}

		public class SearchResultsListAdapter : RecyclerView.Adapter
		{
			private ClaimsDesktop_SearchResultsFragment _fragment;
			/// <summary>
			/// View types returned by GetItemViewType and switched on in OnCreateViewHolder.
			/// </summary>
			private const int VIEW_HEADER = 0;
			private const int VIEW_CLAIM = 1;
			private const int VIEW_LOADING = 2;

			public event EventHandler<int> ItemClick;

			public SearchResultsListAdapter(ClaimsDesktop_SearchResultsFragment fragment)
			{
				_fragment = fragment;
			}

			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				RecyclerView.ViewHolder viewHolder;

				if (viewType == VIEW_HEADER)
				{
					View headerView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.search_results_header_list_item, parent, false);
					viewHolder = new Search_ResultsHeaderViewHolder(headerView);
				}
				else if (viewType == VIEW_LOADING)
				{
					View loadingView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.general_loading_list_item, parent, false);
					viewHolder = new General_LoadingViewHolder(loadingView);
				}
				else
				{
					View agreementView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.claims_desktop_claim_list_item, parent, false);
					// The holder reports its adapter position, which OnItemClick shifts past the
					// header.
					viewHolder = new Claim_AgreementViewHolder(agreementView, OnItemClick);
				}

				return viewHolder;
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				var searchResultList = _fragment._searchResultList;
				int maxCellCount = _fragment.MAX_CELL_COUNT;

				if (holder.GetType() == typeof(Search_ResultsHeaderViewHolder))
				{
					var headerHolder = holder as Search_ResultsHeaderViewHolder;
					// Shows "20+" once the count reaches the page size, whatever the actual total.
					string totalString = searchResultList.Items.Count >= maxCellCount ? "20+" : searchResultList.Items.Count.ToString();

					headerHolder.ItemView.SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.dark_teal_green)));
					// Reads Items[0], so binding the header needs at least one result.
					headerHolder.searchResultsTextView.Text = string.Format("Showing {0} {1} matching \"{2}\"", totalString, searchResultList.Items[0].SearchCriteria.FieldName, searchResultList.Items[0].SearchCriteria.FieldValue);
				}
                else if (holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    var indeterminateHolder = holder as General_LoadingViewHolder;
                    indeterminateHolder.progressBar.Indeterminate = true;
                }
                else if (holder.GetType() == typeof(Claim_AgreementViewHolder))
                {
                    var agreementHolder = holder as Claim_AgreementViewHolder;
                    // Row 0 is the header, so adapter position 1 maps to result 0.
                    int newPosition = position - 1;

                    agreementHolder.ItemView.SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.bright_pink)));
                    agreementHolder.customerNameTextView.Text = searchResultList.Items[newPosition].Agreement.Customer.FullName.Trim();
                    agreementHolder.agreementNumberTextView.Text = searchResultList.Items[newPosition].Agreement.Contract.AgreementNumber;
                    agreementHolder.productFamilyTextView.Text = searchResultList.Items[newPosition].Agreement.Contract.ProductFamily;
                    agreementHolder.contractStatusTextView.Text = searchResultList.Items[newPosition].Agreement.Contract.ContractStatus.ToUpper();
                }
			}

			public override int GetItemViewType(int position)
			{
				var searchResultList = _fragment._searchResultList;
				int pageNumber = _fragment._pageNumber;
				int maxCellCount = _fragment.MAX_CELL_COUNT;

				//First Item Header (VIEW_HEADER)
				//if position is 0, we are at index 0, Header will be shown at index[0]
				if (position == 0)
				{
					return VIEW_HEADER;
				}
				//Last Item (VIEW_LOADING)
				else if (position == searchResultList.Items.Count + 1 && (pageNumber == 1 || (pageNumber > 1 && searchResultList.Items.Count == ((pageNumber - 1) * maxCellCount))))
				{
					// Position Items.Count + 1 is the slot after the last result. It becomes the
					// loading row on page 1, or when every loaded page was full, e.g. 40 results
					// at page 3.
					return VIEW_LOADING;
				}
				//Middle Item (VIEW_CLAIM)
				else
				{
					return VIEW_CLAIM;
				}
			}

			public override int ItemCount
			{
				get
				{
					var searchResultList = _fragment._searchResultList;
					int pageNumber = _fragment._pageNumber;
					int maxCellCount = _fragment.MAX_CELL_COUNT;

					// When the last page came back short, only the header is added. For example,
					// 35 results at page 3 gives 35 < 40, so there are 36 rows; 40 results at page
					// 3 gives 42 rows.
					if (searchResultList.Items.Count < (pageNumber - 1) * maxCellCount)
					{
						return searchResultList.Items.Count + 1; // add header
					}
					else
					{
						return searchResultList.Items.Count + 2; // add header and loading
					}
				}
			}

			/// <summary>
			/// Receives an adapter position from Claim_AgreementViewHolder. The fragment subscribes
			/// to ItemClick in SetRecyclerView before the adapter is attached.
			/// </summary>
			private void OnItemClick(int position)
			{
				// Minus Header (0)
				ItemClick(this, position - 1);
			}
		}

		private void LoadSearchResultList(SearchResultList searchResultList)
		{
			// Only results whose FieldName matches the first existing result's FieldName are
			// appended.
			_searchResultList.Items.AddRange(searchResultList.Items.Where(x => x.SearchCriteria.FieldName == _searchResultList.Items[0].SearchCriteria.FieldName).ToList());

			// Notify the adapter to start drawing the ui
			_isLoadingData = false;
			// Advancing the page makes the full-page check expect one more page's worth of
			// results.
			_pageNumber++;

			// The loading row stays after a full page and goes after a short one, so the row count
			// changes by other than the page's size; every row is bound again.
			_adapter.NotifyDataSetChanged();
		}

		private void RefreshData()
		{
			// Set before the request so further scroll callbacks don't start a duplicate load.
			_isLoadingData = true;
			// The continuation runs on the synchronization context captured here, so the list and
			// adapter are updated on that context.
			eBusinessManager.SearchAgreementsWithClaimActivity_ByValue(_pageNumber, _searchResultList.Items[0].SearchCriteria, new CancellationTokenSource()).ContinueWith(arg =>
			{
				if (arg.Exception == null && !arg.IsCanceled)
				{
					LoadSearchResultList(arg.Result);
				}
				else
				{
					// Cleared on failure or cancellation, with the page number unchanged, so the
					// next scroll to the end retries the same page.
					_isLoadingData = false;
					if (arg.Exception != null)
					{
						// Continuation exceptions come wrapped in an AggregateException, so the
						// inner exception is reported.
						ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
					}
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Position is a result index, already shifted past the header by the adapter.
		/// </summary>
		private void ShowDetails(int position)
		{
			Intent i = new Intent();
			XmlSerializer serializer = new XmlSerializer(typeof(Agreement));
			string xml = "";
			using (StringWriter textWriter = new StringWriter())
			{
				using (XmlWriter xmlWriter = XmlWriter.Create(textWriter))
				{
					serializer.Serialize(xmlWriter, _searchResultList.Items[position].Agreement);
					xml = textWriter.ToString();
				}
			}

			i.SetClass(Activity, typeof(ClaimsDesktop_DetailsActivity));
			// The details activity receives the agreement only as XML under this key.
			i.PutExtra("AGREEMENT_XML", xml);
			StartActivity(i);
		}
	}
}
