/*
 * Shows a paged, pull-to-refresh list of agreements with claim activity, fetched through
 * eBusinessManager.GetAgreementsWithClaimActivity and filtered by the dealer group and dealership
 * in User.Instance.ClaimsDesktopFilter. RefreshData starts a request for _pageNumber, and its
 * continuation runs LoadAgreementList on the UI thread, which either replaces the list (page 1) or
 * appends to it, then advances _pageNumber. The nested adapter reads the fragment's
 * _agreementList, _pageNumber, _isLoadingData and _currentSelectedPosition directly to decide how
 * many rows exist and whether the last row is a spinner or a no-results card. Tapping a row shows
 * the agreement in a child details fragment when a details pane is visible, or serializes it to
 * XML and opens a details activity otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Runtime;
using Android.Support.Design.Widget;
using MELBETRA.PortableLibrary;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MELBETRA.DROID
{
    public class ClaimsDesktop_ListFragment : Android.App.Fragment, IDialogInterfaceOnDismissListener
    {
        /// <summary>
        /// Created once in OnCreate, so rows already loaded survive the view being destroyed and
        /// rebuilt; the adapter renders straight from its Items.
        /// </summary>
        AgreementList _agreementList;
        ClaimsDesktop_FilterDialogFragment _claimsDesktopFilterDialog;

        RecyclerView _recyclerView;
        RecyclerView.LayoutManager _layoutManager;
        ClaimsDesktopListAdapter _adapter;
        SwipeRefreshLayout _swipeRefreshLayout;
        FloatingActionButton _clearFilterClaimsFAB;
        Toolbar _toolBarBottom;
        Toolbar _toolBar;
        AppBarLayout _appBarLayout;

        /// <summary>
        /// Holds the bottom toolbar text so SetToolBarBottom can restore it when the view is
        /// recreated.
        /// </summary>
        string _refreshedTimestamp;
        /// <summary>
        /// True when the layout contains a visible details container (tablet layout); decided again
        /// in each OnViewCreated.
        /// </summary>
        bool _isDualPane;
        /// <summary>
        /// Makes the initial fetch happen on the first view creation only; later view rebuilds
        /// reuse the loaded list.
        /// </summary>
        bool _firstLoad;
        bool _isLoadingData;
        int _currentSelectedPosition;
        /// <summary>
        /// The next page to request, starting at 1. It only advances after a successful load, so a
        /// failed or canceled request retries the same page.
        /// </summary>
        int _pageNumber;

        /// <summary>
        /// Page size the paging checks assume: a page with exactly this many rows means more may
        /// follow.
        /// </summary>
        const int maxCellCount = 20;

        View _rootView;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _agreementList = new AgreementList();
            _pageNumber = 1;
            _firstLoad = true;
            // -1 means no row is selected; the adapter highlights nothing and the activities and
            // notes menu items do nothing.
            _currentSelectedPosition = -1;
            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
			return inflater.Inflate(Resource.Layout.Claims_Fragment_ClaimsDesktopList, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
			base.OnViewCreated(view, savedInstanceState);

			_rootView = view;

			// The toolbars must be found before RefreshData, which writes "Updating..." into the
			// bottom toolbar's timestamp view.
			SetToolBar(view);
			SetToolBarBottom(view);

            if (_firstLoad)
            {
                _firstLoad = false;
                // The reply is handled later on the UI thread, by which time SetSwipeRefreshLayout
                // and SetRecyclerView below have set _swipeRefreshLayout and _adapter, which
                // LoadAgreementList uses.
                RefreshData();
            }

			View claimsDetailsView = view.FindViewById<View>(Resource.Id.ClaimsDesktopDetailsFragmentContainer);
			// On the first load the list is still empty, so no details are shown here;
			// LoadAgreementList selects the first row once data arrives. On a rebuilt view the
			// kept list lets the old selection be shown again.
			_isDualPane = claimsDetailsView != null && claimsDetailsView.Visibility == ViewStates.Visible;
			if (_isDualPane && _agreementList.Items.Count > 0)
            {
				// Clamps a stale or unset selection to the first row, e.g. -1 or an index past a
				// shorter list both become 0.
				if (_currentSelectedPosition < 0 || _currentSelectedPosition > _agreementList.Items.Count - 1)
				{
					_currentSelectedPosition = 0;
				}
				ShowDetails(_currentSelectedPosition);
            }

			SetAppBarLayout(view);
			SetSwipeRefreshLayout(view);
			SetRecyclerView(view);
            SetFilterClaimsFAB(view);
        }

		public override void OnHiddenChanged(bool hidden)
		{
			base.OnHiddenChanged(hidden);

			// Reapplies this fragment's toolbar when it is shown again after being hidden.
			if (!hidden)
			{
				SetToolBar(_rootView);
			}
		}

        void SetAppBarLayout(View view)
		{
			_appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.ClaimsDesktopAppBar);
        }

		void SetToolBar(View view)
		{
			_toolBar = (Toolbar)view.FindViewById(Resource.Id.MainToolBar);

			// When the fragment's layout has its own toolbar, the activity's toolbar is hidden and
			// this one is set up instead; otherwise the activity's toolbar is reused.
			if (_toolBar != null)
			{
				Activity.FindViewById(Resource.Id.MainToolBar).Visibility = ViewStates.Gone;
				Activity.SetTitle(Resource.String.Menu_Side_Title_Claims);
				((Client_MenuActivity)Activity).SetUpToolbar(_toolBar);
			}
			else
			{
				Activity.SetTitle(Resource.String.Menu_Side_Title_Claims);
				((Client_MenuActivity)Activity).SetUpToolbar(Activity.FindViewById<Toolbar>(Resource.Id.MainToolBar));
			}
		}

		void SetToolBarBottom(View view)
        {
            _toolBarBottom = (Toolbar)view.FindViewById(Resource.Id.ClaimsDesktopToolBarBottom);
			// Restores the last timestamp text; it is null before any load has finished.
			_toolBarBottom.FindViewById<TextView>(Resource.Id.ToolBarBottomTimestampTextView).Text = _refreshedTimestamp;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Handlers are unhooked from the widgets of the view being destroyed; OnViewCreated
            // hooks fresh ones onto the new widgets.
            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
            _adapter.ItemClick -= OnItemClick;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // The menu chosen depends on _isDualPane, which is set in OnViewCreated.
            if (_isDualPane)
            {
                inflater.Inflate(Resource.Menu.Claims_Menu_ClaimDesktopListWithActivities, menu);
            }
            else
            {
                inflater.Inflate(Resource.Menu.Claims_Menu_ClaimDesktopList, menu);
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Intent intent = new Intent();

			switch (item.ItemId)
			{
				case Resource.Id.ClaimsDesktopSingleActivitesMenu:
				case Resource.Id.ClaimsDesktopSingleNotesMenu:
					// With no agreement selected (a reset still loading, or no results) there is
					// nothing to open.
					if (_currentSelectedPosition < 0)
					{
						break;
					}

					// Serialize and send the selected Agreement to next screen START
					XmlSerializer serializer = new XmlSerializer(typeof(Agreement));
					string agreementXml;
					using (StringWriter sw = new StringWriter())
					{
						using (XmlWriter xw = XmlWriter.Create(sw))
						{
							// The selected Agreement is written as XML text so it can travel in
							// the Intent as a string extra under "AGREEMENT_XML".
							serializer.Serialize(xw, _agreementList.Items[_currentSelectedPosition]);
							agreementXml = sw.ToString();
						}
					}

					if (item.ItemId == Resource.Id.ClaimsDesktopSingleActivitesMenu)
					{
						intent.SetClass(Activity, typeof(ClaimsDesktop_AttachmentsActivity));
					}
					else if (item.ItemId == Resource.Id.ClaimsDesktopSingleNotesMenu)
					{
						intent.SetClass(Activity, typeof(ClaimsDesktop_NotesActivity));
					}

					intent.PutExtra("AGREEMENT_XML", agreementXml);
					// Serialize and send the selected Agreement to next screen END
					StartActivity(intent);
					break;
				case Resource.Id.ClaimsDesktopSearchMenu:
					intent.SetClass(Activity, typeof(ClaimsDesktop_SearchListActivity));
					StartActivity(intent);
					break;
				default:
					break;
			}

            return base.OnOptionsItemSelected(item);
        }

        void RefreshData()
        {
            // Page 1 means a full reload; any other page is an append triggered by scrolling.
            bool isReset = _pageNumber == 1;

			// This flag blocks swipe, filter reset and paging while a request is in flight. It is
			// cleared in LoadAgreementList, or when the request fails.
			_isLoadingData = true;
            if (isReset)
            {
                _refreshedTimestamp = "Updating...";
                _toolBarBottom.FindViewById<TextView>(Resource.Id.ToolBarBottomTimestampTextView).Text = _refreshedTimestamp;
            }

			// With no filter, 0 is passed for both the dealer group and the dealership IDs.
			if (User.Instance.ClaimsDesktopFilter != null)
			{
				eBusinessManager.GetAgreementsWithClaimActivity(_pageNumber, User.Instance.ClaimsDesktopFilter.DealerGroup.ID, User.Instance.ClaimsDesktopFilter.Dealership.ID).ContinueWith(arg =>
	                {
						// A faulted task carries an AggregateException, so its InnerException is
						// what gets reported; a canceled request just stops the spinner with no
						// message.
						if (arg.Exception == null && !arg.IsCanceled)
						{
							LoadAgreementList(arg.Result);
						}
						else
						{
							_isLoadingData = false;
							_swipeRefreshLayout.Refreshing = false;
							if (arg.Exception != null)
							{
								ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
							}
						}
	                }, TaskScheduler.FromCurrentSynchronizationContext());
			}
			else
			{
				eBusinessManager.GetAgreementsWithClaimActivity(_pageNumber, 0, 0).ContinueWith(arg =>
	                {
						if (arg.Exception == null && !arg.IsCanceled)
						{
							LoadAgreementList(arg.Result);
						}
						else
						{
							_isLoadingData = false;
							_swipeRefreshLayout.Refreshing = false;
							if (arg.Exception != null)
							{
								ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
							}
						}
	                }, TaskScheduler.FromCurrentSynchronizationContext());
			}
        }

        void ResetData()
        {
            if (!_isLoadingData)
            {
                // Resetting to page 1 and clearing the selection makes the adapter treat the list
                // as a fresh load.
                _pageNumber = 1;
                _currentSelectedPosition = -1;

                // RefreshData is started before the list is cleared, so _isLoadingData is already
                // true when the adapter rebinds; the single remaining row is then drawn as a
                // full-height loading card.
                RefreshData();

                // Remove items displayed in RecyclerView
                int listCount = _agreementList.Items.Count();
                _agreementList.Items.Clear();
                if (_adapter.ItemCount > 0)
                {
                    _adapter.NotifyItemRangeRemoved(0, listCount);
                }

				// The clear-filter button is visible only while a filter is set.
				if (User.Instance.ClaimsDesktopFilter == null)
                {
                    _clearFilterClaimsFAB.Hide();
				}
				else if (User.Instance.ClaimsDesktopFilter != null)
				{
					_clearFilterClaimsFAB.Show();
				}
            }
        }

        /* This is used for Tablet UI */
        void ShowDetails(int position)
        {
            if (_isDualPane)
            {
                // Create new fragment to display
                ClaimsDesktop_DetailsFragment detailsFragment = (ClaimsDesktop_DetailsFragment)ChildFragmentManager.FindFragmentByTag("CLAIMS_DESKTOP_DETAILS");
				if (detailsFragment == null)
				{
					// The first call creates and adds the details fragment under a fixed tag;
					// later calls find it by that tag and only swap its agreement.
					detailsFragment = ClaimsDesktop_DetailsFragment.NewInstance(_agreementList.Items[position]);

					// Execute fragment transaction
					FragmentTransaction viewDetailFragmentTransaction = ChildFragmentManager.BeginTransaction();
					viewDetailFragmentTransaction.Add(Resource.Id.ClaimsDesktopDetailsFragmentContainer, detailsFragment, "CLAIMS_DESKTOP_DETAILS");
					viewDetailFragmentTransaction.SetTransition(FragmentTransit.FragmentFade);
					viewDetailFragmentTransaction.Commit();
				}
				else
				{
					detailsFragment.UpdateAgreement(_agreementList.Items[position]);
				}
            }
            else
            {
                Intent intent = new Intent();

                // Serialize and send the selected Agreement to next screen START
                XmlSerializer serializer = new XmlSerializer(typeof(Agreement));
                string agreementXml;
                using (StringWriter sw = new StringWriter())
                {
                    using (XmlWriter xw = XmlWriter.Create(sw))
                    {
                        serializer.Serialize(xw, _agreementList.Items[position]);
                        agreementXml = sw.ToString();
                    }
                }

                intent.SetClass(Activity, typeof(ClaimsDesktop_DetailsActivity));
                intent.PutExtra("AGREEMENT_XML", agreementXml);
                // Serialize and send the selected Agreement to next screen END

                StartActivity(intent);
            }
        }

		void LoadAgreementList(AgreementList agreementList)
		{
			// Read before _pageNumber is incremented, so it reflects which page this reply belongs
			// to.
			bool isReset = _pageNumber == 1;

			_isLoadingData = false;
			// After page 1 loads, _pageNumber becomes 2; the adapter and scroll listener compare
			// the row count with (_pageNumber - 1) * 20 to decide whether another page may follow.
			_pageNumber++;

			// Stop progress bar
			_swipeRefreshLayout.Refreshing = false;

			if (isReset)
			{
				// Remove items displayed in RecyclerView
				int listCount = _agreementList.Items.Count();
				_agreementList.Items.Clear();
				// The reply's list object replaces the old one, so later appends go into the list
				// returned by the service.
				_agreementList.Items = agreementList.Items;
				if (_adapter.ItemCount > 0)
				{
					_adapter.NotifyItemRangeRemoved(0, listCount);
				}

				// Insert new list to RecyclerView
				_adapter.NotifyItemChanged(0);
				_adapter.NotifyItemRangeInserted(1, _agreementList.Items.Count);

				_recyclerView.ScrollToPosition(0);


				if (_isDualPane && _agreementList.Items.Count > 0)
				{
					// A selection still in range is kept; only an unset or out-of-range one moves
					// to row 0 and refreshes the details pane.
					if (_currentSelectedPosition < 0 || _currentSelectedPosition > _agreementList.Items.Count - 1)
					{
						_currentSelectedPosition = 0;
						ShowDetails(_currentSelectedPosition);
					}
				}
				else
				{
					// On phones, or with no agreements to select, there is no persistent
					// selection, so no row stays highlighted after a reload.
					_currentSelectedPosition = -1;
				}

				// Update ToolBar TimeStamp
				_refreshedTimestamp = string.Format("Updated\n{0}", DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt"));
				_toolBarBottom.FindViewById<TextView>(Resource.Id.ToolBarBottomTimestampTextView).Text = _refreshedTimestamp;
			}
			else
			{
				_agreementList.Items.AddRange(agreementList.Items);
				// The spinner row stays after a full page and goes after a short one, so the row
				// count changes by other than the page's size; every row is bound again.
				_adapter.NotifyDataSetChanged();
			}
		}

        void OnItemClick(object sender, int position)
        {
            ShowDetails(position);
        }

        void FilterClaimsFAB_Click(object sender, EventArgs e)
        {
            _claimsDesktopFilterDialog = new ClaimsDesktop_FilterDialogFragment();
            _claimsDesktopFilterDialog.Show(ChildFragmentManager, "CLAIMS_FILTER_DIALOG");
        }

        void ClearFilterClaimsFAB_Click(object sender, System.EventArgs e)
        {
            // Ignored while a request is in flight, so the filter cannot change under a pending
            // load.
            if (!_isLoadingData)
            {
				User.Instance.ClaimsDesktopFilter = null;

                ResetData();
            }
        }

		void SetSwipeRefreshLayout(View view)
		{
			_swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.ClaimsDesktopSwipeRefreshLayout);
			_swipeRefreshLayout.SetColorSchemeResources(Resource.Color.ENT_PrimaryColor);
			_swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
		}

        void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            if (!_isLoadingData)
            {
                // Unlike ResetData, the current rows stay on screen during a swipe refresh;
                // LoadAgreementList replaces them when page 1 arrives.
                _pageNumber = 1;
				_refreshedTimestamp = "Updating...";
				_toolBarBottom.FindViewById<TextView>(Resource.Id.ToolBarBottomTimestampTextView).Text = _refreshedTimestamp;

                RefreshData();
            }
        }

        void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.ClaimsDesktopListRecyclerView);

            _layoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);

            _adapter = new ClaimsDesktopListAdapter(this);
            _adapter.ItemClick += OnItemClick;
            _recyclerView.SetAdapter(_adapter);

            // Runs on each scroll, and may fetch the next page once the last row comes into view.
            _recyclerView.AddOnScrollListener(new RecyclerViewOnScrollListener(Activity, () => {
                int visibleItemCount = _recyclerView.ChildCount;
                int itemCount = _recyclerView.GetAdapter().ItemCount;
                int firstVisibleItemPosition = ((LinearLayoutManager)_layoutManager).FindFirstVisibleItemPosition();

                // e.g. 8 visible rows starting at position 13 with 21 rows total: 8 + 13 >= 21, so
                // the end has been reached.
                if (visibleItemCount + firstVisibleItemPosition >= itemCount)
                {
                    // More pages are only requested when every page so far was full, e.g. 40 rows
                    // with _pageNumber 3 gives 40 == 2 * 20; a short final page stops paging.
                    if (_agreementList.Items.Count == (_pageNumber - 1) * maxCellCount && !_isLoadingData)
                    {
                        RefreshData();
                    }
                }
            }));

        }

        void SetFilterClaimsFAB(View view)
        {
             FloatingActionButton filterClaimsFAB = view.FindViewById<FloatingActionButton>(Resource.Id.ClaimsDesktopFilterClaimsButton);
             _clearFilterClaimsFAB = view.FindViewById<FloatingActionButton>(Resource.Id.ClaimsDesktopClearFilterClaimsButton);

            filterClaimsFAB.Click += FilterClaimsFAB_Click;
            _clearFilterClaimsFAB.Click += ClearFilterClaimsFAB_Click;

			// Syncs the clear-filter button with the stored filter when the view is built, acting
			// only if its visibility disagrees.
			if (User.Instance.ClaimsDesktopFilter == null && _clearFilterClaimsFAB.Visibility == ViewStates.Visible)
            {
				_clearFilterClaimsFAB.Hide();
			}
			else if (User.Instance.ClaimsDesktopFilter != null && _clearFilterClaimsFAB.Visibility == ViewStates.Invisible)
			{
				_clearFilterClaimsFAB.Show();
			}
        }

		public void OnDismiss(IDialogInterface dialog)
		{
			// Reloads from page 1 with whatever filter is stored in User.Instance when a dialog is
			// dismissed.
			ResetData();
		}

		/// <summary>
		/// Renders the agreement rows plus at most one extra row, a loading spinner or a no-results
		/// card, as decided by ItemCount and GetItemViewType.
		/// </summary>
		public class ClaimsDesktopListAdapter : RecyclerView.Adapter
		{
			const int VIEW_LOADING = 0;
			const int VIEW_ITEM = 1;
			const int VIEW_NO_RESULTS = 2;

			/// <summary>
			/// Being nested, the adapter reads the fragment's private fields directly instead of
			/// holding its own copy of the data.
			/// </summary>
			ClaimsDesktop_ListFragment _fragment;

			#region Events
			public event EventHandler<int> ItemClick;
			#endregion

			public ClaimsDesktopListAdapter(ClaimsDesktop_ListFragment fragment)
			{
				_fragment = fragment;
			}

			#region Override Methods
			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				RecyclerView.ViewHolder viewHolder;

				if (viewType == VIEW_ITEM)
				{
					View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Claims_CardList_Agreement, parent, false);
					viewHolder = new Claim_AgreementViewHolder(itemView, OnClick);
				}
				else if (viewType == VIEW_NO_RESULTS)
				{
					View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_CardListNoResult, parent, false);
					viewHolder = new General_NoResultsViewHolder(itemView);
				}
				else
				{
					View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_CardListLoading, parent, false);
					viewHolder = new General_LoadingViewHolder(itemView);
				}

				return viewHolder;
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				var agreementList = _fragment._agreementList;
				var currentSelectedPosition = _fragment._currentSelectedPosition;
				var loading = _fragment._isLoadingData;

				// Exact type checks pick the binding; a holder of any other type is left unbound.
				if (holder.GetType() == typeof(Claim_AgreementViewHolder))
				{
					var customClaimHolder = holder as Claim_AgreementViewHolder;

					customClaimHolder.customerNameTextView.Text = agreementList.Items[position].Customer.FullName.Trim();
					customClaimHolder.agreementNumberTextView.Text = agreementList.Items[position].Contract.AgreementNumber;
					customClaimHolder.productFamilyTextView.Text = agreementList.Items[position].Contract.ProductFamily;
					customClaimHolder.contractStatusTextView.Text = agreementList.Items[position].Contract.ContractStatus.ToUpper();

					// The selected row gets a light grey background; every other row is reset to
					// white because holders are reused.
					if (currentSelectedPosition == position)
					{
						customClaimHolder.ItemView.SetBackgroundColor(Color.Argb(255, 224, 224, 224));
					}
					else
					{
						customClaimHolder.ItemView.SetBackgroundColor(Color.White);
					}

				}
				else if (holder.GetType() == typeof(General_LoadingViewHolder))
				{
					var customLoadingHolder = holder as General_LoadingViewHolder;
					customLoadingHolder.progressBar.Indeterminate = true;

					// An empty list while loading means a full reload, so the spinner fills the
					// space left under the toolbars; otherwise it is a wrap-content footer below
					// the rows.
					if (agreementList.Items.Count == 0 && loading)
					{
						customLoadingHolder.ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.ENT_BackgroundColor)));

						if (_fragment._appBarLayout != null)
						{
							// e.g. a 1600-pixel fragment view with 112-pixel toolbars and a
							// 48-pixel app bar gives a 1600 - 112 - 112 - 48 = 1328-pixel card.
							customLoadingHolder.ItemView.LayoutParameters.Height = _fragment.View.Height - _fragment._toolBar.Height - _fragment._toolBarBottom.Height - _fragment._appBarLayout.Height;
						}
						else
						{
							customLoadingHolder.ItemView.LayoutParameters.Height = _fragment.View.Height - _fragment._toolBar.Height - _fragment._toolBarBottom.Height;
						}
					}
					else
					{
						customLoadingHolder.ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.ENT_BackgroundColorWhite)));
						customLoadingHolder.ItemView.LayoutParameters.Height = LinearLayout.LayoutParams.WrapContent;
					}
				}
				else if (holder.GetType() == typeof(General_NoResultsViewHolder))
				{
					var noResultsHolder = holder as General_NoResultsViewHolder;
					// The no-results card is sized the same way as the full-height loading card,
					// so it fills the list area.
					noResultsHolder.ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.ENT_BackgroundColor)));
					noResultsHolder.noResultsTextView.Text = "No Agreements To Display";

					if (_fragment._appBarLayout != null)
					{
						noResultsHolder.ItemView.LayoutParameters.Height = _fragment.View.Height - _fragment._toolBar.Height - _fragment._toolBarBottom.Height - _fragment._appBarLayout.Height;
					}
					else
					{
						noResultsHolder.ItemView.LayoutParameters.Height = _fragment.View.Height - _fragment._toolBar.Height - _fragment._toolBarBottom.Height;
					}
				}
			}

			public override int GetItemViewType(int position)
			{
				var agreementList = _fragment._agreementList;
				var pageNumber = _fragment._pageNumber;
				var isLoading = _fragment._isLoadingData;

				// The spinner sits one past the last agreement, either during a page-1 load or
				// while the last page was full. e.g. 20 rows with _pageNumber 2: position 20 is
				// the spinner.
				if (position == agreementList.Items.Count && (pageNumber == 1 || (pageNumber > 1 && agreementList.Items.Count == (pageNumber - 1) * maxCellCount)))
				{
					return VIEW_LOADING;
				}
				else
				{
					// Any other position is an agreement row, except when the list is empty, where
					// the only row is the no-results card.
					if (agreementList.Items.Count > 0)
					{
						return VIEW_ITEM;
					}
					else
					{
						return VIEW_NO_RESULTS;
					}
				}
			}

			public override int ItemCount
			{
				get
				{
					var agreementList = _fragment._agreementList;
					var pageNumber = _fragment._pageNumber;

					// A short last page means no more data, so no spinner row is added; with
					// nothing at all, the one row is the no-results card. e.g. 7 rows with
					// _pageNumber 2: 7 < 20 gives 7 rows.
					if (agreementList.Items.Count < (pageNumber - 1) * maxCellCount)
					{
						if (agreementList.Items.Count > 0)
						{
							return agreementList.Items.Count;
						}
						else
						{
							return 1;
						}
					}
					else
					{
						// Page 1 or a full last page adds the spinner row, e.g. 0 rows at page 1
						// gives 1 loading row, and 20 rows at _pageNumber 2 gives 21.
						return agreementList.Items.Count + 1;
					}
				}
			}
			#endregion

			/// <summary>
			/// Clicks only count while a handler is attached to ItemClick.
			/// </summary>
			void OnClick(int position)
			{
				if (ItemClick != null)
				{
					// Rebinding the old row and then the new one moves the grey highlight before
					// the fragment shows the details.
					NotifyItemChanged(_fragment._currentSelectedPosition);
					_fragment._currentSelectedPosition = position;

					NotifyItemChanged(_fragment._currentSelectedPosition);
					ItemClick(this, position);
				}
			}
		}
    }
}
