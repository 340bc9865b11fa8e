/*
 * Shows a paged list of top stores or top product groups for the value passed in the intent. Two
 * tabs switch between the lists, pulling down reloads the list, and scrolling to the end loads the
 * next page. RefreshData fetches one page on a background task. Back on the UI thread it replaces
 * or appends _tableData and advances _pageNumber. The nested adapter reads _tableData, _pageNumber
 * and _isReloadingData directly to choose the row count and row kinds, so it is notified after
 * each change to them. _isReloadingData keeps scroll, pull and tab changes from starting
 * overlapping fetches.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Content;
using MELBETRA.PortableLibrary;
using MELBETRA.DROID.Classes;

namespace MELBETRA.DROID
{
	public class Dashboard_ContractDetailsFragment : Android.App.Fragment
	{
		#region Private

		RecyclerView _recyclerView;
		RecyclerView.LayoutManager _layoutManager;
		ContractDetailsListAdapter _adapter;
		RecyclerViewOnScrollListener _scrollListener;

		SwipeRefreshLayout _swipeRefreshLayout;
		TabLayout _tabLayout;
		Android.Support.V7.Widget.Toolbar _toolBarBottom;

		/// <summary>
		/// This is the page size. A page shorter than this ends the list. For example, after pages
		/// of 20 and 7 rows, _pageNumber is 3 and 27 &lt; 40, so no further page is requested and
		/// no loading row is shown.
		/// </summary>
		int MAX_CELL_COUNT = 20;
		const string LOAD_STORES = "Stores";
		const string LOAD_PRODUCT_GROUPS = "Product Groups";

		/// <summary>
		/// Each row holds "label" and "value" keys. The field stays null until the first view is
		/// created, which is how OnViewCreated tells a first load from a recreated view.
		/// </summary>
		List<Dictionary<string, string>> _tableData;
		/// <summary>
		/// Next page to request, starting at 1. It is raised only after a fetch succeeds, so
		/// (_pageNumber - 1) * MAX_CELL_COUNT is the row count if every loaded page was full.
		/// </summary>
		int _pageNumber;
		/// <summary>
		/// Read from the intent, with 0 as the default. Unless it is positive, both Get methods
		/// return empty lists without calling the broker.
		/// </summary>
		int _selectedValue;
		/// <summary>
		/// True while a fetch is running, from RefreshData until its continuation runs.
		/// </summary>
		bool _isReloadingData;
		/// <summary>
		/// Kept in a field so that SetToolBarBottom can restore the text when the view is
		/// recreated.
		/// </summary>
		string _refreshedTimestamp;

		#endregion


		#region Public

		public string selectedTab;
		public string selectedDetails;

		#endregion

		#region Override Methods

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			_pageNumber = 1;
			_isReloadingData = false;
			selectedTab = LOAD_STORES;
			_selectedValue = Activity.Intent.GetIntExtra("SELECTED_VALUE", 0);
			selectedDetails = Activity.Intent.GetStringExtra("SELECTED_DETAILS");
			_refreshedTimestamp = "Updating...";
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.Dashboard_Details, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// The recycler view, the swipe layout and the bottom toolbar must exist before
			// RefreshData, because its continuation writes to all three.
			SetRecyclerView(view);
			SetSwipeRefreshLayout(view);

			SetTitle();
			SetTabLayout();
			SetToolBarBottom();
			// Only the first view creation starts a load. A recreated view shows the rows this
			// instance already holds.
			if (_tableData == null)
			{
				_tableData = new List<Dictionary<string, string>>();
				RefreshData();
			}
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// SetTabLayout subscribes again on every view creation. Without this, a second view
			// would run each tab change twice.
			_tabLayout.TabSelected -= TabLayout_TabSelected;
			_swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
		}

		#endregion

		#region Methods

		void SetTabLayout()
		{
			// The tab layout and the bottom toolbar are found in the Activity's layout, not in
			// this fragment's view.
			_tabLayout = Activity.FindViewById<TabLayout>(Resource.Id.tabLayout);
			if (_tabLayout != null)
			{
				// Clearing first keeps repeated calls from adding duplicate tabs. The saved tab is
				// selected before subscribing, so this selection does not trigger a reload.
				_tabLayout.RemoveAllTabs();
				_tabLayout.AddTab(_tabLayout.NewTab().SetText("STORES"));
				_tabLayout.AddTab(_tabLayout.NewTab().SetText("PRODUCTS"));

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

		void SetToolBarBottom()
		{
			_toolBarBottom = (Android.Support.V7.Widget.Toolbar)Activity.FindViewById(Resource.Id.toolBarBottom);
			_toolBarBottom.FindViewById<TextView>(Resource.Id.refreshedTextView).Text = _refreshedTimestamp;
		}

		void SetTitle()
		{
			Activity.Title = string.Format("Top {0} {1}", selectedTab, selectedDetails);
		}

		void SetRecyclerView(View view)
		{
			_recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

			// The scroll callback casts this to LinearLayoutManager.
			_layoutManager = new LinearLayoutManager(Activity);
			_recyclerView.SetLayoutManager(_layoutManager);

			_adapter = new ContractDetailsListAdapter(this, Activity);
			_recyclerView.SetAdapter(_adapter);
			_adapter.ItemClick += (sender, e) => ShowDealership(e);

			// The end is reached when the visible count plus the first visible position covers
			// every item. For example, 9 visible items from position 12 of 21 gives 21 >= 21. The
			// next page is fetched only if the rows exactly fill the loaded pages, such as 20 rows
			// with _pageNumber 2.
			_scrollListener = new RecyclerViewOnScrollListener(Activity, () =>
			{
				var visibleItemCount = _recyclerView.ChildCount;
				var totalItemCount = _recyclerView.GetAdapter().ItemCount;
				var pastVisibleItems = ((LinearLayoutManager)_layoutManager).FindFirstVisibleItemPosition();

				if (visibleItemCount + pastVisibleItems >= totalItemCount)
				{
					if (_tableData.Count == (_pageNumber - 1) * MAX_CELL_COUNT && !_isReloadingData)
					{
						RefreshData();
					}
				}
			});
			_recyclerView.AddOnScrollListener(_scrollListener);
		}

		void SetSwipeRefreshLayout(View view)
		{
			_swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
			_swipeRefreshLayout.SetColorSchemeResources(Resource.Color.light_blue);
			_swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
		}

		void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
		{
			// A pull during a fetch is ignored, and that fetch's continuation stops the spinner.
			// Resetting _pageNumber to 1 makes the continuation replace the rows, which stay
			// visible until the new page arrives.
			if (!_isReloadingData)
			{
				_pageNumber = 1;
				_refreshedTimestamp = "Updating...";
				_toolBarBottom.FindViewById<TextView>(Resource.Id.refreshedTextView).Text = _refreshedTimestamp;
				RefreshData();
			}
		}

		void TabLayout_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
		{
			// Positions other than 0 and 1, and reselecting the current tab, change nothing.
			var selected = string.Empty;

			switch (e.Tab.Position)
			{
				case 0:
					selected = LOAD_STORES;
					break;
				case 1:
					selected = LOAD_PRODUCT_GROUPS;
					break;
			}

			if (selected != string.Empty && selectedTab != selected)
			{
				selectedTab = selected;
				SetTitle();

				// During a running fetch, only the title and tab change here. When the fetch in
				// flight ends, its rows are dropped and the chosen tab is loaded.
				if (!_isReloadingData)
				{
					_pageNumber = 1;
					// Unlike a pull, the rows are cleared at once. With no rows and
					// _isReloadingData true, the adapter shows one full-height loading row.
					_tableData.Clear();
					_isReloadingData = true;
					_refreshedTimestamp = "Updating...";
					_toolBarBottom.FindViewById<TextView>(Resource.Id.refreshedTextView).Text = _refreshedTimestamp;
					_adapter.NotifyDataSetChanged();
					RefreshData();
				}
			}
		}

		void ShowDealership(int position)
		{
			var intent = new Intent();
			intent.SetClass(Activity, typeof(Dashboard_ContractDealershipActivity));
			// Passes the tapped row's label to the dealership screen.
			intent.PutExtra("SELECTED_DEALERSHIP", _tableData[position]["label"]);
			this.StartActivity(intent);
		}

		void RefreshData()
		{
			// The flag is set before the task starts, so any scroll, pull or tab change during the
			// fetch sees it.
			_isReloadingData = true;

			// The lambda assigns this on a pool thread, and the continuation reads it.
			List<Dictionary<string, string>> newTableData = new List<Dictionary<string, string>>();
			var tab = selectedTab;

			// The Get methods read _pageNumber while running. The handlers change it only when no
			// fetch is running, so the page requested is the page the continuation counts.
			Task.Factory.StartNew(() =>
			{
				// The tab is read when the fetch starts. A tab change during the fetch is loaded
				// once it ends.
				if (tab == LOAD_STORES)
				{
					newTableData = GetTopDealers();
				}
				else if (tab == LOAD_PRODUCT_GROUPS)
				{
					newTableData = GetTopProductGroups();
				}
			}).ContinueWith((task) =>
			{
				_isReloadingData = false;
				// The flag is already cleared, so a later load can still start after the fragment
				// is detached.
				if (!IsAdded)
				{
					return;
				}
				_swipeRefreshLayout.Refreshing = false;

				// The rows of a tab the user has left are dropped, and the chosen tab is loaded
				// from its first page.
				if (tab != selectedTab)
				{
					_pageNumber = 1;
					_tableData.Clear();
					// RefreshData runs before the notify, so _isReloadingData is true at bind time
					// and the empty list shows the full-height loading row.
					RefreshData();
					_adapter.NotifyDataSetChanged();
					return;
				}
				// A failed fetch keeps the rows and the page number, so the same page is fetched
				// again on the next pull or scroll.
				if (task.Exception != null)
				{
					// Task failures arrive wrapped in an AggregateException, so the inner
					// exception is reported.
					ExceptionHandler.HandleException(Activity, task.Exception.InnerException);
					return;
				}

				// Page 1 is the first load, a pull or a tab change.
				var isNewData = _pageNumber == 1;

				// The page number is raised before the adapter is notified. A full first page of
				// 20 then gives _pageNumber 2 and 21 items, the last one a loading row. Five rows
				// give 5 items and no loading row. Zero rows give one "no results" row.
				_pageNumber++;

				if (isNewData)
				{
					_tableData.Clear();
					_tableData.AddRange(newTableData);
					// The old rows, the loading row and the new page can differ in number, so the
					// whole list is rebound.
					_adapter.NotifyDataSetChanged();

					// With a filter that is not kept updated, the report date is shown; otherwise
					// the current time is shown.
					if (User.Instance.DashboardFilter != null && !User.Instance.DashboardFilter.KeepUpdated)
					{
						_refreshedTimestamp = string.Format("Updated Through:\n{0}",
															User.Instance.DashboardFilter.ReportDate.ToString("MMM dd, yyyy"));
					}
					else
					{
						_refreshedTimestamp = string.Format("Updated:\n{0}", DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt"));
					}
					_toolBarBottom.FindViewById<TextView>(Resource.Id.refreshedTextView).Text = _refreshedTimestamp;
				}
				else
				{
					_tableData.AddRange(newTableData);
					// An appended page replaces the loading row, and a short or empty page ends the
					// list without one, so the whole list is rebound.
					_adapter.NotifyDataSetChanged();
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		List<Dictionary<string, string>> GetTopProductGroups()
		{
			var tableData = new List<Dictionary<string, string>>();

			if (_selectedValue > 0)
			{
				// The broker is called synchronously on the background thread with the current
				// page.
				var topProductGroups = new DashboardBroker().GetTopProductGroups(_pageNumber, selectedDetails);

				// A null table gives an empty page, which ends the list.
				if (topProductGroups.Table1 != null)
				{
					for (var i = 0; i < topProductGroups.Table1.Length; i++)
					{
						// The value is stored as text, and OnBindViewHolder converts it back with
						// ConvertStringToInt and formats it with N0.
						tableData.Add(new Dictionary<string, string>
						{
							{ "label", topProductGroups.Table1[i].ProductGroup},
							{ "value", topProductGroups.Table1[i].SubTotal.ToString()}
						});
					}
				}
			}
			return tableData;
		}

		List<Dictionary<string, string>> GetTopDealers()
		{
			var tableData = new List<Dictionary<string, string>>();

			if (_selectedValue > 0)
			{
				// The same as GetTopProductGroups, with store names as labels.
				var topDealers = new DashboardBroker().GetTopDealers(_pageNumber, selectedDetails);

				if (topDealers.Table1 != null)
				{
					for (var i = 0; i < topDealers.Table1.Length; i++)
					{
						tableData.Add(new Dictionary<string, string>
						{
							{ "label", topDealers.Table1[i].StoreName},
							{ "value", topDealers.Table1[i].SubTotal.ToString()}
						});
					}
				}
			}
			return tableData;
		}

		#endregion


		#region Classes

		/// <summary>
		/// Holds no data of its own and reads the fragment's fields on every call. Only store rows
		/// are clickable.
		/// </summary>
		public class ContractDetailsListAdapter : RecyclerView.Adapter
		{
			#region Constants

			const int VIEW_LOADING = 0;
			const int VIEW_STORE = 1;
			const int VIEW_PRODUCT_GROUP = 2;
			const int VIEW_NO_RESULTS = 3;

			#endregion

			#region Private

			Dashboard_ContractDetailsFragment _fragment;
			Context _context;

			#endregion

			#region Events

			public event EventHandler<int> ItemClick;

			#endregion

			#region Constructors

			public ContractDetailsListAdapter(Dashboard_ContractDetailsFragment fragment, Context context)
			{
				_fragment = fragment;
				_context = context;
			}

			#endregion


			#region Override Methods

			/// <summary>
			/// An unknown view type falls back to the loading layout.
			/// </summary>
			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				RecyclerView.ViewHolder viewHolder;
				if (viewType == VIEW_STORE)
				{
					var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ClickableCell, parent, false);
					viewHolder = new Dashboard_ItemClickableViewHolder(itemView, OnItemClick);
				}
				else if (viewType == VIEW_PRODUCT_GROUP)
				{
					var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_Cell, parent, false);
					viewHolder = new Dashboard_ItemViewHolder(itemView);
				}
				else if (viewType == VIEW_NO_RESULTS)
				{
					var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResults, parent, false);
					viewHolder = new General_NoResultsViewHolder(itemView);
				}
				else
				{
					var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_Loading, parent, false);
					viewHolder = new General_LoadingViewHolder(itemView);
				}
				return viewHolder;
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				var tableData = _fragment._tableData;
				var isReloadingData = _fragment._isReloadingData;

				if (holder.GetType() == typeof(Dashboard_ItemClickableViewHolder))
				{
					var item = holder as Dashboard_ItemClickableViewHolder;
					item.titleTextView.Text = tableData[position]["label"];
					item.detailTextView.Text = General.ConvertStringToInt(tableData[position]["value"]).ToString("N0");
				}
				else if (holder.GetType() == typeof(Dashboard_ItemViewHolder))
				{
					var item = holder as Dashboard_ItemViewHolder;
					item.titleTextView.Text = tableData[position]["label"];
					item.detailTextView.Text = General.ConvertStringToInt(tableData[position]["value"]).ToString("N0");
				}
				else if (holder.GetType() == typeof(General_LoadingViewHolder))
				{
					var item = holder as General_LoadingViewHolder;
					item.progressBar.Indeterminate = true;
					// When nothing is loaded yet, the loader fills the fragment's height minus the
					// bottom toolbar. Otherwise it is a compact row at the end of the list.
					if (tableData.Count == 0 && isReloadingData)
					{
						item.ItemView.SetBackgroundColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(_fragment.Activity, Resource.Color.light_blue)));
						item.ItemView.LayoutParameters.Height = _fragment.View.Height - _fragment._toolBarBottom.Height;
					}
					else
					{
						item.ItemView.SetBackgroundColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(_fragment.Activity, Resource.Color.standard_grey_background)));
						item.ItemView.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
					}
				}
				else if (holder.GetType() == typeof(General_NoResultsViewHolder))
				{
					var item = holder as General_NoResultsViewHolder;
					item.ItemView.LayoutParameters.Height = _fragment.View.Height - _fragment._toolBarBottom.Height;
					item.ItemView.SetBackgroundColor(new Android.Graphics.Color(Android.Support.V4.Content.ContextCompat.GetColor(_fragment.Activity, Resource.Color.light_blue)));
				}
			}

			/// <summary>
			/// When the rows fall short of (_pageNumber - 1) * MAX_CELL_COUNT, the last page was
			/// short, so there is no loading row but at least one row for "no results". Otherwise
			/// one trailing loading row is added. Before the first fetch that gives 0 + 1 = 1. With
			/// 40 rows and _pageNumber 3 it gives 41.
			/// </summary>
			public override int ItemCount
			{
				get
				{
					var tableData = _fragment._tableData;
					var pageNumber = _fragment._pageNumber;
					var maxCellCount = _fragment.MAX_CELL_COUNT;

					if (tableData.Count < ((pageNumber - 1) * maxCellCount))
					{
						return tableData.Count > 0 ? tableData.Count : 1;
					}
					else
					{
						return tableData.Count + 1;
					}
				}
			}

			public override int GetItemViewType(int position)
			{
				var tableData = _fragment._tableData;
				var pageNumber = _fragment._pageNumber;
				var maxCellCount = _fragment.MAX_CELL_COUNT;
				var isStores = _fragment.selectedTab == Dashboard_ContractDetailsFragment.LOAD_STORES;

				// The loading row is the row just past the data while another page is expected:
				// during a page-1 load, or when the rows exactly fill the loaded pages.
				if (position == tableData.Count
					&& (pageNumber == 1 || (pageNumber > 1 && tableData.Count == ((pageNumber - 1) * maxCellCount))))
				{
					return VIEW_LOADING;
				}
				else if (tableData.Count > 0)
				{
					if (isStores)
					{
						return VIEW_STORE;
					}
					else
					{
						return VIEW_PRODUCT_GROUP;
					}
				}
				else
				{
					// Reached at position 0 when the list is empty and the last page was short.
					return VIEW_NO_RESULTS;
				}
			}

			void OnItemClick(int position)
			{
				// Forwards the tapped position to the fragment's ItemClick handler, which opens
				// the dealership.
				ItemClick(this, position);
			}

			#endregion
		}

		#endregion
	}
}
