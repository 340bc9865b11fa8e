/*
 * Shows a paged, filterable list of prepaid-maintenance agreements in a RecyclerView, with a
 * details pane beside it when the layout has a visible details container, and a separate details
 * activity otherwise. RefreshData requests the page held in _pageNumber. LoadAgreementList then
 * either replaces the list (page 1) or appends to it, and advances _pageNumber. The nested adapter
 * reads the fragment's list, page number, loading flag and selection directly to decide the row
 * count, the row kinds and the highlighting. Swipe-to-refresh, scrolling to the end, a dialog
 * dismissal and the clear-filter button all start loads, and each checks _isLoadingData first.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using MELBETRA.PortableLibrary;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Implements the dismiss listener so that closing a dialog can reset and reload the list. The
    /// host must be a Client_MenuActivity, because SetToolBar casts Activity to it.
    /// </summary>
    public class PPMDesktop_ListFragment : Fragment, IDialogInterfaceOnDismissListener
    {
        //============================================================
        // Variables
        //============================================================
        AgreementList _agreementList;
        PPMDesktop_FilterDialogFragment _ppmDesktopFilterDialog;
        RecyclerView _recyclerView;
        RecyclerView.LayoutManager _layoutManager;
        PPMDesktopListAdapter _adapter;
        SwipeRefreshLayout _swipeRefreshLayout;
        FloatingActionButton _clearFilterPPMFAB;

        Toolbar _toolBarBottom, _toolBar;
        AppBarLayout _appBarLayout;

        /// <summary>
        /// Last text shown in the bottom toolbar's timestamp view. It is kept in a field so
        /// SetToolBarBottom can put it back when the view is rebuilt.
        /// </summary>
        string _refreshedTimestamp;

        /// <summary>
        /// Number of agreements the paging logic treats as a full page. A list whose count equals
        /// pages loaded × 20, for example 40 items after 2 pages, is assumed to have more to fetch.
        /// </summary>
        const int MAX_CELL_COUNT = 20;
        bool _isDualPane;
        /// <summary>
        /// Set in OnCreate, which runs once per fragment instance, and cleared on the first
        /// OnViewCreated, so a rebuilt view keeps the loaded list instead of fetching again.
        /// </summary>
        bool _firstLoad;
        /// <summary>
        /// True from the moment RefreshData sends a request until LoadAgreementList or the failure
        /// branch ends it. The adapter also reads it to choose how the loading row looks.
        /// </summary>
        bool _isLoadingData;
        /// <summary>
        /// Index of the highlighted agreement, or -1 for none. It is range-checked against
        /// Items.Count before use, because loads and resets can leave it pointing past the list.
        /// </summary>
        int _currentSelectedPosition;
        /// <summary>
        /// Next page to request, counting from 1. LoadAgreementList increments it after each
        /// successful load, so after n pages it is n + 1; swipe refresh and ResetData set it back
        /// to 1.
        /// </summary>
        int _pageNumber;

        View _rootView;

        //============================================================
        // Lifecycle Methods
        //============================================================
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _agreementList = new AgreementList();
            _pageNumber = 1;
            _firstLoad = true;
            _currentSelectedPosition = -1;

            // Without this call Android does not invoke OnCreateOptionsMenu or
            // OnOptionsItemSelected for this fragment.
            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Fragment_PPMDesktop_List, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _rootView = view;

            SetToolBar(view);
            // This must run before RefreshData below, which writes "Updating..." into the bottom
            // toolbar's text view.
            SetToolBarBottom(view);

            // Refresh Data
            if (_firstLoad)
            {
                // The swipe layout and adapter are created further down; RefreshData touches them
                // only in its continuation, which runs through the UI thread's task scheduler.
                _firstLoad = false;
                RefreshData();
            }

            View detailsFrame = view.FindViewById<View>(Resource.Id.details_fragment_container);
            // The layout decides the mode: the details container must exist and be visible, so
            // layout resources for different screen sizes pick dual pane or phone behaviour.
            _isDualPane = (detailsFrame != null) && (detailsFrame.Visibility == ViewStates.Visible);

            // Dual Pane
            if (_isDualPane && _agreementList.Items.Count > 0)
            {
                // The first fetch has not completed during the first creation, so this mainly
                // applies when the view is rebuilt. An out-of-range selection falls back to the
                // first agreement; for example, position 25 with 20 items becomes 0.
                if ((_currentSelectedPosition < 0) || (_currentSelectedPosition > (_agreementList.Items.Count - 1)))
                {
                    _currentSelectedPosition = 0;
                }

                ShowDetails(_currentSelectedPosition);
            }

            SetAppBarLayout(view);
            SetSwipeRefreshLayout(view);
            // A new adapter is built each time, so a rebuilt view binds straight to the already
            // loaded _agreementList.
            SetRecyclerView(view);
            SetFilterPPMFAB(view);
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            // Nothing is done on hide. When the fragment is shown again, the toolbar and title are
            // set up anew, as in OnViewCreated.
            if (hidden)
            {
            }
            else
            {
                SetToolBar(_rootView);
            }
        }

        void SetAppBarLayout(View view)
        {
            _appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.appbarlayout);
        }

        void SetToolBar(View view)
        {
            _toolBar = (Toolbar)view.FindViewById(Resource.Id.menu_toolbar);
            // When the fragment layout has its own toolbar, the activity's toolbar is hidden and
            // the fragment's toolbar is handed to SetUpToolbar; otherwise the activity's toolbar
            // is used. The cast throws InvalidCastException if the host is another activity type.
            if (_toolBar != null)
            {
                Activity.FindViewById(Resource.Id.menu_toolbar).Visibility = ViewStates.Gone;
                Activity.SetTitle(Resource.String.PPMDesktop);
                ((Client_MenuActivity)Activity).SetUpToolbar(_toolBar);
            }
            else
            {
                Activity.SetTitle(Resource.String.PPMDesktop);
                ((Client_MenuActivity)Activity).SetUpToolbar(Activity.FindViewById<Toolbar>(Resource.Id.menu_toolbar));
            }
        }

        void SetToolBarBottom(View view)
        {
            // toolbar_bottom is required in the layout, since there is no null check. The stored
            // timestamp text is put back so a rebuilt view shows the last status.
            _toolBarBottom = (Toolbar)view.FindViewById(Resource.Id.toolbar_bottom);
            _toolBarBottom.FindViewById<TextView>(Resource.Id.refreshed_timestamp_textview).Text = _refreshedTimestamp;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Detaches the handlers attached in SetSwipeRefreshLayout and SetRecyclerView; both
            // are attached again to new objects if the view is rebuilt.
            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
            _adapter.ItemClick -= OnItemClick;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Tablet and phone layouts get different menu resources, chosen by the _isDualPane
            // value set in OnViewCreated.
            if (_isDualPane)
            {
                inflater.Inflate(Resource.Menu.menu_ppmdesktop_list, menu);
            }
            else
            {
                inflater.Inflate(Resource.Menu.menu_ppmdesktop_list_phone, menu);
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Intent intent = new Intent();

            switch (item.ItemId)
            {
                case Resource.Id.menu_ppmdesktop_search:
                    intent.SetClass(Activity, typeof(PPMDesktop_SearchListActivity));
                    StartActivity(intent);
                    break;

                case Resource.Id.menu_ppmdesktop_viewnotes:
                    // No agreement is selected before the list loads, or when it is empty.
                    if ((_currentSelectedPosition < 0) || (_currentSelectedPosition > (_agreementList.Items.Count - 1)))
                    {
                        break;
                    }

                    // The agreement is passed to the notes activity as XML text under
                    // "AGREEMENT_XML", the same form ShowDetails uses for the details activity.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(Agreement));
                    string xmlString;
                    using (StringWriter textWriter = new StringWriter())
                    {
                        using (XmlWriter xmlWriter = XmlWriter.Create(textWriter))
                        {
                            xmlSerializer.Serialize(xmlWriter, _agreementList.Items[_currentSelectedPosition]);
                            xmlString = textWriter.ToString();
                        }
                    }

                    intent.SetClass(Activity, typeof(PPMDesktop_NotesActivity));
                    intent.PutExtra("AGREEMENT_XML", xmlString);
                    StartActivity(intent);
                    break;
            }

            // Both handled cases still fall through to the base call, so the result is whatever
            // the base class returns.
            return base.OnOptionsItemSelected(item);
        }

        //============================================================
        // Events
        //============================================================
        void RefreshData()
        {
            bool isPageOne = _pageNumber == 1;
            // The flag is set before the request, so the scroll listener, swipe refresh and
            // ResetData ignore further triggers until this load ends.
            _isLoadingData = true;

            // Only a page-1 load changes the timestamp text; later pages show the adapter's
            // loading row at the end of the list instead.
            if (isPageOne)
            {
                _refreshedTimestamp = "Updating...";
                _toolBarBottom.FindViewById<TextView>(Resource.Id.refreshed_timestamp_textview).Text = _refreshedTimestamp;
            }

            // With a filter, the request is narrowed by its dealer group and dealership IDs;
            // without one, both IDs are sent as 0. Both branches handle the result in the same
            // way.
            if (User.Instance.PPMDesktopFilter != null)
            {
                // Continuation runs on the UI thread so LoadAgreementList can touch views; a failed
                // request ends the load too, so a refresh or the next page can be asked for again.
                eBusinessManager.GetAgreementsWithPrePaidMaintenance(_pageNumber, User.Instance.PPMDesktopFilter.DealerGroup.ID, User.Instance.PPMDesktopFilter.Dealership.ID)
                    .ContinueWith(arg =>
                    {
                        if (arg.Exception == null)
                        {
                            LoadAgreementList(arg.Result);
                        }
                        else
                        {
                            _isLoadingData = false;
                            _swipeRefreshLayout.Refreshing = false;
                            if (Activity != null)
                            {
                                // InnerException is passed because Task.Exception is an
                                // AggregateException wrapping the request's failure. The call is
                                // skipped when the fragment is no longer attached to an activity.
                                ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                            }
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                // Used when User.Instance has no filter; the continuation matches the filtered
                // branch.
                eBusinessManager.GetAgreementsWithPrePaidMaintenance(_pageNumber, 0, 0)
                    .ContinueWith(arg =>
                    {
                        if (arg.Exception == null)
                        {
                            LoadAgreementList(arg.Result);
                        }
                        else
                        {
                            _isLoadingData = false;
                            _swipeRefreshLayout.Refreshing = false;
                            if (Activity != null)
                            {
                                ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                            }
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        void ResetData()
        {
            // A reset requested while a load is running is dropped, not queued.
            if (!_isLoadingData)
            {
                _pageNumber = 1;
                _currentSelectedPosition = -1;

                // RefreshData sets the loading flag, and the page is already 1, so after the clear
                // below the adapter reports one row: ItemCount gives 0 + 1, and GetItemViewType
                // makes position 0 the full-height loading cell.
                RefreshData();

                // Clear AgreementList
                int size = _agreementList.Items.Count();
                // size was read before Clear, so the removal notice covers every old row; for
                // example, 40 rows are removed for a two-page list.
                _agreementList.Items.Clear();
                if (_adapter.ItemCount > 0)
                {
                    _adapter.NotifyItemRangeRemoved(0, size);
                }

                // Hide ClearFilterFAB
                if (User.Instance.PPMDesktopFilter == null)
                {
                    // The clear-filter button is visible only while a filter is set.
                    _clearFilterPPMFAB.Hide();
                }
                // Show ClearFilterFAB
                else if(User.Instance.PPMDesktopFilter != null)
                {
                    _clearFilterPPMFAB.Show();
                }
            }
        }

        /// <summary>
        /// position must be a valid index into _agreementList.Items. Callers either range-check it
        /// first or take it from a tapped row.
        /// </summary>
        void ShowDetails(int position)
        {
            // Dual Pane
            if (_isDualPane)
            {
                // The details fragment is looked up by tag in the child manager, so it is added
                // once and later selections only update it.
                PPMDesktop_DetailsFragment detailsFragment = (PPMDesktop_DetailsFragment)ChildFragmentManager.FindFragmentByTag("PPM_DESKTOP_DETAILS");

                if (detailsFragment == null)
                {
                    detailsFragment = PPMDesktop_DetailsFragment.NewInstance(_agreementList.Items[position]);
                    var ft = ChildFragmentManager.BeginTransaction();
                    ft.Add(Resource.Id.details_fragment_container, detailsFragment, "PPM_DESKTOP_DETAILS");
                    ft.SetTransition(FragmentTransit.FragmentFade);
                    ft.Commit();
                }
                else
                {
                    if (_agreementList.Items.Count > 0)
                    {
                        detailsFragment.UpdateAgreement(_agreementList.Items[position]);
                    }
                }
            }

            // Phone
            else
            {
                // On a phone the agreement goes to PPMDesktop_DetailsActivity as XML under
                // "AGREEMENT_XML".
                Intent intent = new Intent();
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Agreement));
                string xmlString;
                using (StringWriter textWriter = new StringWriter())
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(textWriter))
                    {
                        xmlSerializer.Serialize(xmlWriter, _agreementList.Items[position]);
                        xmlString = textWriter.ToString();
                    }
                }

                intent.SetClass(Activity, typeof(PPMDesktop_DetailsActivity));
                intent.PutExtra("AGREEMENT_XML", xmlString);
                StartActivity(intent);
            }
        }

        //============================================================
        // setup UI
        //============================================================
        void SetSwipeRefreshLayout(View view)
        {
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.list_swiperefreshlayout);
            _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.neonred);
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
        }

        void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.list_recyclerview);
            _layoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);

            // The adapter reads this fragment's fields directly, so it depends on _agreementList,
            // which OnCreate creates.
            _adapter = new PPMDesktopListAdapter(this);
            _adapter.ItemClick += OnItemClick;
            _recyclerView.SetAdapter(_adapter);

            // Scroll Listener for Load More Data
            RecyclerViewOnScrollListener scrollListener = new RecyclerViewOnScrollListener(Activity, () =>
            {
                // The callback fetches the next page only when the last row is visible, the list
                // holds exactly (pageNumber - 1) × 20 items and nothing is loading. Example: 41
                // rows, first visible 33 and 8 visible gives 41 >= 41; with 40 items and
                // pageNumber 3, page 3 is requested, while 35 items means the last page was short
                // and nothing is fetched.
                int visibleItemCount = _recyclerView.ChildCount;
                int totalItemCount = _recyclerView.GetAdapter().ItemCount;
                int pastVisiblesItems = ((LinearLayoutManager)_layoutManager).FindFirstVisibleItemPosition();

                if (visibleItemCount + pastVisiblesItems >= totalItemCount)
                {
                    if (_agreementList.Items.Count == (_pageNumber - 1) * MAX_CELL_COUNT)
                    {
                        if (!_isLoadingData)
                        {
                            RefreshData();
                        }
                    }
                }
            });

            _recyclerView.AddOnScrollListener(scrollListener);
        }

        void SetFilterPPMFAB(View view)
        {
            FloatingActionButton filterFAB = view.FindViewById<FloatingActionButton>(Resource.Id.floatingactionbutton_filter);
            _clearFilterPPMFAB = view.FindViewById<FloatingActionButton>(Resource.Id.floatingactionbutton_clearfilter);

            filterFAB.Click += FilterPPMFAB_Click;
            _clearFilterPPMFAB.Click += ClearFilterPPMFAB_Click;

            // No Filter -> Hide ClearFilter FAB
            if (User.Instance.PPMDesktopFilter == null && _clearFilterPPMFAB.Visibility == ViewStates.Visible)
            {
                _clearFilterPPMFAB.Hide();
            }
            // Filter -> Show ClearFilter FAB
            else if (User.Instance.PPMDesktopFilter != null && _clearFilterPPMFAB.Visibility == ViewStates.Invisible)
            {
                _clearFilterPPMFAB.Show();
            }
        }

        //============================================================
        // Event Handlers
        //============================================================
        public void OnDismiss(IDialogInterface dialog)
        {
            // Called through the dismiss-listener interface. Any dismissal resets to page 1 and
            // reloads with whatever filter User.Instance now holds.
            ResetData();
        }

        void FilterPPMFAB_Click(object sender, EventArgs e)
        {
            _ppmDesktopFilterDialog = new PPMDesktop_FilterDialogFragment();
            // Shown through the child fragment manager, so the dialog belongs to this fragment.
            _ppmDesktopFilterDialog.Show(ChildFragmentManager, "PPM_FILTER_DIALOG");
        }

        void ClearFilterPPMFAB_Click(object sender, EventArgs e)
        {
            if (!_isLoadingData)
            {
                // The filter is cleared only when the reset will actually run, since ResetData
                // would also refuse while a load is running.
                User.Instance.PPMDesktopFilter = null;
                ResetData();
            }
        }

        //============================================================
        // Adapter Event Handlers
        //============================================================
        void OnItemClick(object sender, int position)
        {
            // Raised by the adapter's OnClick after the selection has moved to position.
            ShowDetails(position);
        }

        //============================================================
        // Data Event Handlers
        //============================================================
        void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // A swipe during a load does nothing here; the running load turns the spinner off when
            // it finishes or fails. Existing rows stay until page 1 arrives: with 40 items on page
            // 1, ItemCount is 41, and row 40 is the compact loading row.
            if (!_isLoadingData)
            {
                _pageNumber = 1;
                _refreshedTimestamp = "Updating...";
                _toolBarBottom.FindViewById<TextView>(Resource.Id.refreshed_timestamp_textview).Text = _refreshedTimestamp;

                RefreshData();
            }
        }

        void LoadAgreementList(AgreementList agreementList)
        {
            // isPageOne is read before _pageNumber is incremented, because after the increment
            // every load would look like a later page.
            bool isPageOne = _pageNumber == 1;
            // The flag is cleared before the notifications below, so rebinding sees the finished
            // state.
            _isLoadingData = false;
            _pageNumber++;

            _swipeRefreshLayout.Refreshing = false;

            // Page 1
            if (isPageOne)
            {
                _agreementList.Items.Clear();
                _agreementList.Items = agreementList.Items;

                // The old rows, the loading row and the new rows all change, and the new count
                // depends on whether the page came back full.
                _adapter.NotifyDataSetChanged();
                _recyclerView.ScrollToPosition(0);

                // Dual Pane (select the first agreement by default)
                if (_isDualPane)
                {
                    // When a short or empty page leaves the old selection out of range, the
                    // selection falls to 0. With an empty list, 0 is still past Count - 1 = -1, so
                    // the details pane is not touched and the notes menu item does nothing.
                    if ((_currentSelectedPosition < 0) || (_currentSelectedPosition > (_agreementList.Items.Count - 1)))
                    {
                        _currentSelectedPosition = 0;

                        if (_agreementList.Items.Count > 0)
                        {
                            ShowDetails(_currentSelectedPosition);
                        }
                    }
                }
                // Phone
                else
                {
                    // Phone mode keeps no highlighted row after a reload.
                    _currentSelectedPosition = -1;
                }

                // The text is formatted with the device's current culture and local time.
                _refreshedTimestamp = string.Format("Updated\n{0}", DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt"));
                _toolBarBottom.FindViewById<TextView>(Resource.Id.refreshed_timestamp_textview).Text = _refreshedTimestamp;
            }
            // Page > 1
            else
            {
                // For example, 20 items plus a page of 7 gives 27 rows and no loading row. Because
                // 27 differs from 40, the scroll listener also stops asking for more.
                _agreementList.Items.AddRange(agreementList.Items);
                // New rows start where the loading row was, which stays only after a full page.
                _adapter.NotifyDataSetChanged();
            }
        }

        //============================================================
        // Adapter
        //============================================================
        public class PPMDesktopListAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// Values returned by GetItemViewType and passed back to OnCreateViewHolder.
            /// </summary>
            const int VIEW_LOADING = 0;
            const int VIEW_ITEM = 1;
            const int VIEW_NO_RESULTS = 2;

            PPMDesktop_ListFragment _fragment;

            public event EventHandler<int> ItemClick;

            public PPMDesktopListAdapter(PPMDesktop_ListFragment fragment)
            {
                _fragment = fragment;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Any view type other than item or no-results, which here means VIEW_LOADING, gets
                // the loading cell.
                RecyclerView.ViewHolder vh;

                // inflate agreement item cell
                if (viewType == VIEW_ITEM)
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Cell_AgreementList_Item, parent, false);
                    // The holder is given OnClick as its tap callback.
                    vh = new PPM_AgreementViewHolder(itemView, OnClick);
                }

                // inflate no results cell
                else if (viewType == VIEW_NO_RESULTS)
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Cell_General_NoResults, parent, false);
                    vh = new General_NoResultsViewHolder(itemView);
                }

                // inflate loading cell
                else
                {
                    View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Cell_General_Loading, parent, false);
                    vh = new General_LoadingViewHolder(itemView);
                }

                return vh;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                AgreementList agreementList = _fragment._agreementList;
                int currentSelectedPosition = _fragment._currentSelectedPosition;
                bool isLoadingData = _fragment._isLoadingData;

                // Dispatches on the holder's runtime type rather than on the position's view type;
                // the three holder classes created in OnCreateViewHolder are the ones checked
                // here.
                var viewType = holder.GetType();

                // Show Agreement
                if (viewType == typeof(PPM_AgreementViewHolder))
                {
                    PPM_AgreementViewHolder vh = holder as PPM_AgreementViewHolder;
                    Agreement agreement = agreementList.Items[position];

                    // Populate data to the item cell
                    vh.customerNameTextView.Text = agreement.Customer.FullName.Trim();
                    vh.agreementNumberTextView.Text = agreement.Contract.AgreementNumber;
                    vh.productNameTextView.Text = agreement.Contract.ProductName;

                    // Set Default Formatting
                    vh.customerNameTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.black));
                    vh.agreementNumberTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.gray));
                    vh.productNameTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.gray));

                    // Recycled holders keep the previous agreement's styling, so the colours are
                    // reset above and the strike-through bit is masked off here before the status
                    // checks below.
                    vh.customerNameTextView.PaintFlags = vh.customerNameTextView.PaintFlags & ~PaintFlags.StrikeThruText;
                    vh.agreementNumberTextView.PaintFlags = vh.customerNameTextView.PaintFlags & ~PaintFlags.StrikeThruText;
                    vh.productNameTextView.PaintFlags = vh.customerNameTextView.PaintFlags & ~PaintFlags.StrikeThruText;

                    // Cancelled -> Strike Through
                    if (agreement.Contract.ContractStatus == "Cancelled")
                    {
                        // Status takes precedence: a cancelled agreement is struck through with
                        // default colours and is not checked for expiry or redemptions.
                        vh.customerNameTextView.PaintFlags = PaintFlags.StrikeThruText;
                        vh.agreementNumberTextView.PaintFlags = PaintFlags.StrikeThruText;
                        vh.productNameTextView.PaintFlags = PaintFlags.StrikeThruText;
                    }
                    else
                    {
                        // Expired -> Light Gray Text
                        if (General.ConvertStringToDateTime(agreement.Contract.ExpirationDate) < DateTime.Now)
                        {
                            // Expiry is tested only for agreements that are not cancelled, by
                            // comparing the parsed expiration date with the current local time;
                            // expired rows skip the redemption check.
                            vh.customerNameTextView.SetTextColor(Color.LightGray);
                            vh.agreementNumberTextView.SetTextColor(Color.LightGray);
                            vh.productNameTextView.SetTextColor(Color.LightGray);
                        }
                        else
                        {
                            // A redemption on or after now minus 90 days turns the row red. For
                            // example, one 89 days old qualifies and one 91 days old does not; the
                            // loop stops at the first match.
                            bool hasRecentRedemption = false;
                            foreach (PPMRedemption redemption in agreement.PPMRedemptions)
                            {
                                if (redemption.DateRedeemed >= DateTime.Now.AddDays(-90))
                                {
                                    hasRecentRedemption = true;
                                    break;
                                }
                            }

                            if (hasRecentRedemption)
                            {
                                // Recently Redeemed -> Red Text
                                vh.customerNameTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.neonred));
                                vh.agreementNumberTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.neonred));
                                vh.productNameTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.neonred));
                            }
                        }
                    }

                    // Default
                    if (currentSelectedPosition != position)
                    {
                        // The background is set in both branches because holders are recycled, and
                        // only the row matching the fragment's selection is shaded.
                        holder.ItemView.SetBackgroundColor(Android.Graphics.Color.White);
                    }
                    // Currently Selected
                    else
                    {
                        holder.ItemView.SetBackgroundColor(Color.Argb(255, 224, 224, 224));
                    }
                }

                // Loading Data
                else if (viewType == typeof(General_LoadingViewHolder))
                {
                    General_LoadingViewHolder vh = holder as General_LoadingViewHolder;
                    vh.progressBar.Indeterminate = true;

                    // First Load
                    if ((agreementList.Items.Count == 0) && isLoadingData)
                    {
                        // With an empty list and a load running, the cell fills the list area: the
                        // fragment height minus the fragment toolbar, the bottom toolbar and, if
                        // present, the app bar. For example, 1600 - 150 - 120 - 150 = 1180; a
                        // missing fragment toolbar counts as 0.
                        vh.ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.lightGray)));

                        if (_fragment._appBarLayout != null)
                        {
                            vh.ItemView.LayoutParameters.Height = _fragment.View.Height - (_fragment._toolBar?.Height ?? 0) - _fragment._toolBarBottom.Height - _fragment._appBarLayout.Height;
                        }
                        else
                        {
                            vh.ItemView.LayoutParameters.Height = _fragment.View.Height - (_fragment._toolBar?.Height ?? 0) - _fragment._toolBarBottom.Height;
                        }
                    }
                    // Continue Scrolling (load more data in the background)
                    else
                    {
                        // Any other case, such as a refresh over existing rows, the next page, or
                        // an empty list after a failed first load, gets a compact red row of
                        // wrap-content height.
                        vh.ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.neonred)));
                        vh.ItemView.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                    }
                }

                // No Results
                else if(viewType == typeof(General_NoResultsViewHolder))
                { 
                    General_NoResultsViewHolder vh = holder as General_NoResultsViewHolder;
                    // Sized like the first-load cell, so the message fills the list area.
                    vh.ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.lightGray)));
                    vh.noResultsTextView.Text = "No Agreements To Display";

                    if (_fragment._appBarLayout != null)
                    {
                        vh.ItemView.LayoutParameters.Height = _fragment.View.Height - (_fragment._toolBar?.Height ?? 0) - _fragment._toolBarBottom.Height - _fragment._appBarLayout.Height;
                    }
                    else
                    {
                        vh.ItemView.LayoutParameters.Height = _fragment.View.Height - (_fragment._toolBar?.Height ?? 0) - _fragment._toolBarBottom.Height;
                    }
                }
            }

            public override int GetItemViewType(int position)
            {
                AgreementList agreementList = _fragment._agreementList;
                int pageNumber = _fragment._pageNumber;

                // Trailing row at index Items.Count is the loading cell while page 1 is pending or
                // the last page came back full; otherwise it falls through to item or no-results.
                // Example: after 2 full pages (pageNumber 3, 40 items) position 40 shows loading.
                if ((position == agreementList.Items.Count) && ((pageNumber == 1) || ((pageNumber > 1) && (agreementList.Items.Count == ((pageNumber - 1) * MAX_CELL_COUNT)))))
                {
                    return VIEW_LOADING;
                }
                else
                {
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
                    AgreementList agreementList = _fragment._agreementList;
                    int pageNumber = _fragment._pageNumber;

                    // Count below (pageNumber - 1) * MAX_CELL_COUNT means the last page came back
                    // short, so there is no more data and no trailing loading row. Example:
                    // pageNumber 3, 35 items gives 35 rows; 40 items gives 41. An empty finished
                    // list gives 1 row for the no-results cell.
                    if (agreementList.Items.Count < ((pageNumber - 1) * MAX_CELL_COUNT))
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
                        return agreementList.Items.Count + 1;
                    }
                }
            }

            void OnClick(int position)
            {
                // Update Selected Row
                if (ItemClick != null)
                {
                    // The previous and the new selected rows are both rebound so the highlight
                    // moves. When no handler is subscribed, nothing happens at all, not even the
                    // highlight.
                    NotifyItemChanged(_fragment._currentSelectedPosition);
                    _fragment._currentSelectedPosition = position;
                    NotifyItemChanged(_fragment._currentSelectedPosition);

                    // Raised after the field is updated, so the notes menu item acts on the tapped
                    // agreement.
                    ItemClick(this, position);
                }
            }
        }
    }
}
