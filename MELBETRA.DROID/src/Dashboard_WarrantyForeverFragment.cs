/*
 * Shows a dashboard tab of warranty call and contract figures as a pull-to-refresh list of five
 * cards, each card holding its own small nested list. The fragment fetches one facts object on a
 * pool thread. It keeps that object and a reloading flag in fields that the outer adapter reads on
 * every count and view-type query, to choose between a loading row, a no-results row and the
 * cards. Each bound card gets a fresh inner adapter built from the facts and a heading string.
 * That string both labels the card and selects which figures fill its rows, so both adapters must
 * use identical strings.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Support.V4.Widget;
using System;
using System.Threading.Tasks;
using MELBETRA.PortableLibrary;
using Android.Support.V4.Content;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Holds the fetched facts and the reloading flag as fields of the fragment instance, so they
    /// outlive a destroyed view. The list, its adapter and the swipe layout are rebuilt each time a
    /// view is created.
    /// </summary>
    public class Dashboard_WarrantyForeverFragment : Android.Support.V4.App.Fragment
    {
        #region Private Member Variables

        private RecyclerView _recyclerView;
        private RecyclerView.LayoutManager _layoutManager;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private WarrantyForeverListAdapter _adapter;
        /// <summary>
        /// Null until the first successful fetch. While it is null the outer adapter shows a single
        /// loading or no-results row instead of the cards.
        /// </summary>
        private WarrantyForeverQuickFactsRev2 _warrantyForeverQuickFacts;
        private Android.Views.View _rootView;
        /// <summary>
        /// Set true when a fetch starts and false in its continuation. It blocks overlapping swipe
        /// refreshes, and while there are no facts yet it makes the list show the loading row
        /// rather than the no-results row.
        /// </summary>
        private bool _isReloadingData;

        #endregion

        #region Public Methods and Overrides

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _isReloadingData = false;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _rootView = view;

            SetRecyclerView(view);
            SetSwipeRefreshLayout(view);

            // Facts kept from an earlier view are reused after the view is recreated, so returning
            // to this tab shows the old cards without a new fetch. Only a swipe reloads them.
            if (_warrantyForeverQuickFacts == null)
                RefreshData();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Unhooks the handler from the layout of the view being destroyed. OnViewCreated hooks
            // a fresh layout each time, so without this step a handler would stay attached to
            // every old layout.
            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.RecyclerViewFragment, container, false);
        }

        #endregion

        #region Private Methods

        private void SetRecyclerView(Android.Views.View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _layoutManager = new LinearLayoutManager(Activity);
            // A new adapter is made for each view. It reads the fragment's fields directly instead
            // of holding its own copy of the data, which is why it takes the fragment and not only
            // the context.
            _adapter = new WarrantyForeverListAdapter(this, Activity);

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
        }

        private void SetSwipeRefreshLayout(Android.Views.View view)
        {
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.colorAccent);
            // Paired with the removal in OnDestroyView.
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
        }

        private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // A swipe during a running load starts nothing. The spinner stays up until that load's
            // continuation clears it.
            if (_isReloadingData == false)
                RefreshData();
        }

        private void RefreshData()
        {
            // Raised before the task starts, so any count or view-type query the list makes before
            // the result arrives yields the loading row while there are no facts yet.
            _isReloadingData = true;

            // Only the visible tab drives the shared bottom toolbar of the page fragment found
            // under the DASHBOARD tag. The continuation makes the matching call with false.
            if (UserVisibleHint == true)
            {
                ((Dashboard_ViewPagerFragment)Activity.FragmentManager.FindFragmentByTag("DASHBOARD")).UpdateToolBarBottom(true);
            }

            Task.Factory.StartNew(() =>
            {
                // The broker call runs on a pool thread. The field is only swapped in the
                // continuation, so the adapter keeps showing the previous facts until new ones
                // arrive. If the call throws, the field keeps its old value, which is null on a
                // first load and so leads to the no-results card.
                return new DashboardBroker().GetWarrantyForeverQuickFactsRev2();
            })
            .ContinueWith(task =>
            {
                // This runs on the UI thread, because the continuation uses the scheduler captured
                // when RefreshData was called. That makes it safe to touch the swipe layout, the
                // toolbar, the facts and the adapter here. It runs whether the fetch succeeded or
                // threw, so the loading flag and spinner are always cleared.
                _isReloadingData = false;
                // Once the fragment is detached, this early return skips all view, toolbar and
                // adapter work. The flag is cleared just above it so that a later swipe is not
                // blocked.
                if (!IsAdded)
                    return;
                _swipeRefreshLayout.Refreshing = false;

                if (UserVisibleHint == true)
                {
                    ((Dashboard_ViewPagerFragment)Activity.FragmentManager.FindFragmentByTag("DASHBOARD")).UpdateToolBarBottom(false);
                }

                // On success the facts are replaced even when a previous set was being shown. On
                // failure the aggregate's first inner exception goes to the shared handler and the
                // previous facts stay in place.
                if (task.Exception == null)
                    _warrantyForeverQuickFacts = task.Result;
                else
                    ExceptionHandler.HandleException(Activity, task.Exception.InnerException);

                // The first load moves the list from one placeholder row to five cards, so the
                // whole list is rebound.
                _adapter.NotifyDataSetChanged();
            },
            TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion


        /// <summary>
        /// Top-level list of the tab: five cards when facts exist, otherwise one placeholder row.
        /// It holds no data of its own and asks the fragment on every call, so a
        /// NotifyDataSetChanged after a field change is enough to switch modes.
        /// </summary>
        public class WarrantyForeverListAdapter : RecyclerView.Adapter
        {
            #region Private Member Variables

            /// <summary>
            /// VIEW_LOADING is served by the final else branch of OnCreateViewHolder, which also
            /// catches any unmatched type.
            /// </summary>
            private const int VIEW_LOADING = 0;
            private const int VIEW_PRE_AUTH_MTD = 1;
            private const int VIEW_PRE_AUTH_YTD = 2;
            private const int VIEW_PRE_AUTH_ITD = 3;
            private const int VIEW_GENERAL_QUESTIONS = 4;
            private const int VIEW_CONTRACTS = 5;
            private const int VIEW_NO_RESULTS = 6;

            private Dashboard_WarrantyForeverFragment _fragment;
            private Context _context;

            #endregion

            #region Public Methods and Overrides

            public WarrantyForeverListAdapter(Dashboard_WarrantyForeverFragment fragment, Context context)
            {
                _fragment = fragment;
                _context = context;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder vh;

                // The five card types inflate the same layout and the same holder. They stay
                // distinct only because GetItemViewType returns one type per position.
                if (viewType == VIEW_PRE_AUTH_MTD)
                {
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_WarrantyForeverQuickFactsListRecyclerView, parent, false);

                    vh = new Dashboard_WarrantyForeverQuickFactsListViewHolder(v);
                }
                else if (viewType == VIEW_PRE_AUTH_YTD)
                {
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_WarrantyForeverQuickFactsListRecyclerView, parent, false);

                    vh = new Dashboard_WarrantyForeverQuickFactsListViewHolder(v);
                }
                else if (viewType == VIEW_PRE_AUTH_ITD)
                {
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_WarrantyForeverQuickFactsListRecyclerView, parent, false);

                    vh = new Dashboard_WarrantyForeverQuickFactsListViewHolder(v);
                }
                else if (viewType == VIEW_GENERAL_QUESTIONS)
                {
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_WarrantyForeverQuickFactsListRecyclerView, parent, false);
                    vh = new Dashboard_WarrantyForeverQuickFactsListViewHolder(v);
                }
                else if (viewType == VIEW_CONTRACTS)
                {
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_WarrantyForeverQuickFactsListRecyclerView, parent, false);
                    vh = new Dashboard_WarrantyForeverQuickFactsListViewHolder(v);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResultsLayout, parent, false);
                    // The placeholder takes half of the list's height at creation time, for
                    // example 400 pixels in an 800-pixel list.
                    v.LayoutParameters.Height = parent.Height / 2;
                    v.SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(_context, Resource.Color.antiFlashWhite)));

                    vh = new General_NoResultsViewHolder(v);
                }
                else
                {
                    // Reached for VIEW_LOADING and for any type not matched above.
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_LoadingLayout, parent, false);
                    v.LayoutParameters.Height = parent.Height / 2;
                    v.SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(_context, Resource.Color.antiFlashWhite)));

                    vh = new General_LoadingViewHolder(v);
                }

                return vh;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // Only card holders are bound. The loading and no-results rows show their layouts
                // as inflated.
                if (holder.GetType() == typeof(Dashboard_WarrantyForeverQuickFactsListViewHolder))
                {
                    var quickFactsHolder = holder as Dashboard_WarrantyForeverQuickFactsListViewHolder;

                    string itemType = string.Empty;
                    // Position picks the heading, in the same order as GetItemViewType. These
                    // strings must match the case labels and ItemCount checks of
                    // WarrantyForeverQuickFactsListAdapter character for character, including the
                    // ® sign; otherwise the card shows a header and empty rows. A position past 4
                    // leaves the string empty.
                    switch (position)
                    {
                        case 0:
                            itemType = "PRE-AUTHORIZATION CALLS MTD";
                            break;

                        case 1:
                            itemType = "PRE-AUTHORIZATION CALLS YTD";
                            break;

                        case 2:
                            itemType = "PRE-AUTHORIZATION CALLS ITD";
                            break;

                        case 3:
                            itemType = "GENERAL QUESTION CALLS";
                            break;

                        case 4:
                            itemType = "WARRANTY FOREVER® CONTRACTS";
                            break;
                    }

                    // A new layout manager and inner adapter are made on every bind, so a recycled
                    // card always shows the facts object current at bind time. After a refresh,
                    // NotifyDataSetChanged rebinds each card and hands it the new object.
                    var itemLayoutManager = new LinearLayoutManager(_context);
                    quickFactsHolder.recyclerView.SetLayoutManager(itemLayoutManager);
                    var itemsAdapter = new WarrantyForeverQuickFactsListAdapter(_context, _fragment._warrantyForeverQuickFacts, itemType);
                    quickFactsHolder.recyclerView.SetAdapter(itemsAdapter);
                }
            }

            /// <summary>
            /// Both no-facts branches return 1, and GetItemViewType decides whether that single row
            /// is the loading or the no-results placeholder.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    var warrantyForeverQuickFacts = _fragment._warrantyForeverQuickFacts;
                    var isLoading = _fragment._isReloadingData;

                    // Five matches the five cards of GetItemViewType.
                    if (warrantyForeverQuickFacts != null) return 5;
                    else if (isLoading == true) return 1;
                    else return 1;
                }
            }

            public override int GetItemViewType(int position)
            {
                var warrantyForeverQuickFacts = _fragment._warrantyForeverQuickFacts;
                var isLoading = _fragment._isReloadingData;

                // Positions 4 and above all map to the contracts card. ItemCount keeps positions
                // within 0 to 4.
                if (warrantyForeverQuickFacts != null)
                {
                    if (position == 0) return VIEW_PRE_AUTH_MTD;
                    if (position == 1) return VIEW_PRE_AUTH_YTD;
                    if (position == 2) return VIEW_PRE_AUTH_ITD;
                    if (position == 3) return VIEW_GENERAL_QUESTIONS;
                    return VIEW_CONTRACTS;
                }
                else if (isLoading == true) return VIEW_LOADING;
                else return VIEW_NO_RESULTS;
            }
            #endregion
        }

        /// <summary>
        /// Nested list inside one card. Row 0 is a header showing the heading string, and rows from
        /// 1 show label and value pairs for that heading. It keeps the facts reference it was built
        /// with, so it sees no later refresh until the outer adapter rebinds and replaces it.
        /// </summary>
        public class WarrantyForeverQuickFactsListAdapter : RecyclerView.Adapter
        {
            #region Private Member Variables

            private const int VIEW_HEADER = 0;
            private const int VIEW_ITEM = 1;

            private Context _context;
            private WarrantyForeverQuickFactsRev2 _warrantyForeverQuickFacts;
            private string _itemType;

            #endregion

            #region Public Methods and Overrides

            public WarrantyForeverQuickFactsListAdapter(Context context, WarrantyForeverQuickFactsRev2 warrantyForeverQuickFacts, string itemType)
            {
                _context = context;
                _warrantyForeverQuickFacts = warrantyForeverQuickFacts;
                _itemType = itemType;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder vh;

                if (viewType == VIEW_ITEM)
                {
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ListRowDetailLayout, parent, false);

                    vh = new Dashboard_ItemViewHolder(v);
                }
                else
                {
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Dashboard_ListRowHeaderLayout, parent, false);
                    vh = new Dashboard_HeaderViewHolder(v);
                }

                return vh;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                if (holder.GetType() == typeof(Dashboard_ItemViewHolder))
                {
                    var itemViewHolder = holder as Dashboard_ItemViewHolder;

                    // The heading string alone selects the set of figures. A string with no
                    // matching case leaves the item rows unbound.
                    switch (_itemType)
                    {
                        case "PRE-AUTHORIZATION CALLS MTD":
                            {
                                if (position == 1)
                                {
                                    itemViewHolder.titleTextView.Text = "1st Time Callers";
                                    // N0 rounds to a whole number and adds group separators in the
                                    // current culture. For example, 12345 becomes "12,345" under
                                    // en-US.
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.FirstTimePreauthCallsTakenMTD.ToString("N0");
                                }
                                else if (position == 2)
                                {
                                    itemViewHolder.titleTextView.Text = "1st Time Conversions";
                                    // Shows the converted count with group separators, and the
                                    // rate as the stored fraction times 100 with up to two
                                    // decimals and no trailing zeros. For example, 1234 and 0.125
                                    // give "1,234 (12.5%)" under en-US.
                                    itemViewHolder.detailTextView.Text = string.Format("{0} ({1}%)", _warrantyForeverQuickFacts.FirstTimePreauthCallsConvertedMTD.ToString("N0"), (_warrantyForeverQuickFacts.FirstTimePreauthCallsPercentageConvertedMTD * 100).ToString("0.##"));
                                }
                                else if (position == 3)
                                {
                                    itemViewHolder.titleTextView.Text = "Subsequent Calls";
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.PreviousCallerPreauthCallsTakenMTD.ToString("N0");
                                }
                                else if (position == 4)
                                {
                                    itemViewHolder.titleTextView.Text = "Subsequent Conversions";
                                    itemViewHolder.detailTextView.Text = string.Format("{0} ({1}%)", _warrantyForeverQuickFacts.PreviousCallerPreauthCallsConvertedMTD.ToString("N0"), (_warrantyForeverQuickFacts.PreviousCallerPreauthCallsPercentageConvertedMTD * 100).ToString("0.##"));
                                }
                            }
                            break;

                        case "PRE-AUTHORIZATION CALLS YTD":
                            {
                                if (position == 1)
                                {
                                    itemViewHolder.titleTextView.Text = "1st Time Callers";
                                    // Same four rows as the MTD case, reading the YTD fields.
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.FirstTimePreauthCallsTakenYTD.ToString("N0");
                                }
                                else if (position == 2)
                                {
                                    itemViewHolder.titleTextView.Text = "1st Time Conversions";
                                    itemViewHolder.detailTextView.Text = string.Format("{0} ({1}%)", _warrantyForeverQuickFacts.FirstTimePreauthCallsConvertedYTD.ToString("N0"), (_warrantyForeverQuickFacts.FirstTimePreauthCallsPercentageConvertedYTD * 100).ToString("0.##"));
                                }
                                else if (position == 3)
                                {
                                    itemViewHolder.titleTextView.Text = "Subsequent Calls";
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.PreviousCallerPreauthCallsTakenYTD.ToString("N0");
                                }
                                else if (position == 4)
                                {
                                    itemViewHolder.titleTextView.Text = "Subsequent Conversions";
                                    itemViewHolder.detailTextView.Text = string.Format("{0} ({1}%)", _warrantyForeverQuickFacts.PreviousCallerPreauthCallsConvertedYTD.ToString("N0"), (_warrantyForeverQuickFacts.PreviousCallerPreauthCallsPercentageConvertedYTD * 100).ToString("0.##"));
                                }
                            }
                            break;

                        case "PRE-AUTHORIZATION CALLS ITD":
                            {
                                if (position == 1)
                                {
                                    itemViewHolder.titleTextView.Text = "1st Time Callers";
                                    // Same four rows again, reading the ITD fields.
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.FirstTimePreauthCallsTakenITD.ToString("N0");
                                }
                                else if (position == 2)
                                {
                                    itemViewHolder.titleTextView.Text = "1st Time Conversions";
                                    itemViewHolder.detailTextView.Text = string.Format("{0} ({1}%)", _warrantyForeverQuickFacts.FirstTimePreauthCallsConvertedITD.ToString("N0"), (_warrantyForeverQuickFacts.FirstTimePreauthCallsPercentageConvertedITD * 100).ToString("0.##"));
                                }
                                else if (position == 3)
                                {
                                    itemViewHolder.titleTextView.Text = "Subsequent Calls";
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.PreviousCallerPreauthCallsTakenITD.ToString("N0");
                                }
                                if (position == 4)
                                {
                                    itemViewHolder.titleTextView.Text = "Subsequent Conversions";
                                    itemViewHolder.detailTextView.Text = string.Format("{0} ({1}%)", _warrantyForeverQuickFacts.PreviousCallerPreauthCallsConvertedITD.ToString("N0"), (_warrantyForeverQuickFacts.PreviousCallerPreauthCallsPercentageConvertedITD * 100).ToString("0.##"));
                                }
                            }
                            break;

                        case "GENERAL QUESTION CALLS":
                            {
                                if (position == 1)
                                {
                                    itemViewHolder.titleTextView.Text = "Calls MTD";
                                    // Three rows, one per period, matching the 4 that ItemCount
                                    // returns for this heading (the header plus three).
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.GeneralQuestionCallsMTD.ToString("N0");
                                }
                                else if (position == 2)
                                {
                                    itemViewHolder.titleTextView.Text = "Calls YTD";
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.GeneralQuestionCallsYTD.ToString("N0");
                                }
                                else if (position == 3)
                                {
                                    itemViewHolder.titleTextView.Text = "Calls ITD";
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.GeneralQuestionCallsITD.ToString("N0");
                                }
                            }
                            break;

                        case "WARRANTY FOREVER® CONTRACTS":
                            {
                                if (position == 1)
                                {
                                    // The only item row, since ItemCount returns 2 for this
                                    // heading.
                                    itemViewHolder.titleTextView.Text = "Total Contracts";
                                    itemViewHolder.detailTextView.Text = _warrantyForeverQuickFacts.TotalActiveContracts.ToString("N0");
                                }
                            }
                            break;
                    }
                }
                else if (holder.GetType() == typeof(Dashboard_HeaderViewHolder))
                {
                    var headerViewHolder = holder as Dashboard_HeaderViewHolder;
                    // The header displays the heading string itself, so changing a heading's
                    // wording also changes the switch key it must match.
                    headerViewHolder.headerTitleTextView.Text = _itemType;
                }
            }

            public override int ItemCount
            {
                get 
                {
                    // Counts include the header row: contracts has one figure row, general
                    // questions three, and every other heading, an unmatched one included, four.
                    if (_itemType == "WARRANTY FOREVER® CONTRACTS") return 2;
                    if (_itemType == "GENERAL QUESTION CALLS") return 4;

                    return 5;
                }
            }

            public override int GetItemViewType(int position)
            {
                // Position 0 is always the header, which OnCreateViewHolder inflates from the
                // header layout. Every other position uses the row layout.
                if (position == 0) return VIEW_HEADER;

                return VIEW_ITEM;
            }
            #endregion
        }
    }
}
