/*
 * Home tab of the client menu. When created, it sends the stored push device ID to the server for
 * the current user. It then shows a fixed three-row list whose rows depend on the user's access
 * flags. Tapping a row forwards its position plus one to
 * Client_MenuActivity.ToggleDrawerSelection. The title and the fragment's own toolbar are set on
 * the activity when the view is created and again whenever the fragment is shown.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MELBETRA.PortableLibrary;
using System;

namespace MELBETRA.DROID
{
    public class HomeFragment : Android.App.Fragment
{
        RecyclerView _recyclerView;
        RecyclerView.LayoutManager _layoutManager;
        HomeListAdapter _adapter;
        /// <summary>
        /// Kept so OnHiddenChanged can set up the toolbar again.
        /// </summary>
        View _rootView;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LinkUserLoginDevice();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.home_tab_list, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetHasOptionsMenu(true);
            _rootView = view;
            SetUpToolBar(view);
            SetRecyclerView(view);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Detaches the handler that SetRecyclerView attached.
            _adapter.ItemClick -= OnItemClick;
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
            }
            else
            {
                // Handle when fragment is shown
                SetUpToolBar(_rootView);
            }
        }

        private void SetUpToolBar(View view)
        {
            // Looks up the toolbar id through the activity and hides it, then passes the toolbar
            // found in this fragment's view to the menu activity. The cast assumes the host is
            // Client_MenuActivity.
            Activity.FindViewById(Resource.Id.toolbar).Visibility = ViewStates.Gone;

            Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.toolbar);
            Activity.SetTitle(Resource.String.home);
            ((Client_MenuActivity)Activity).SetUpToolbar(toolbar);
        }

        private void LinkUserLoginDevice()
        {
            // Receive device ID
            int pushDeviceID = ((App)Activity.Application).LoadPushDeviceCredentials().Item1;

            // An ID of 0 is skipped and nothing is sent. The server call's result, including any
            // failure, is not acted on.
            if (pushDeviceID != 0)
            {
                //Save device id to server
                eBusinessManager.AddUserRegistrationDevice(User.Instance.UserName, pushDeviceID).ContinueWith(arg =>
                {
                });
            }
        }

        private void OnItemClick(object sender, int position)
        {
            // Exact type comparison, so clicks are ignored under any other host activity.
            if (Activity.GetType() == typeof(Client_MenuActivity))
            {
                ((Client_MenuActivity)Activity).ToggleDrawerSelection(position + 1); // Add home (plus one)
            }
        }

        private void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.home_list);
            _layoutManager = new LinearLayoutManager(Activity);

            // Subscribed here and removed in OnDestroyView.
            _adapter = new HomeListAdapter();
            _adapter.ItemClick += OnItemClick;

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
        }

        public class HomeListAdapter : RecyclerView.Adapter
        {
            public event EventHandler<int> ItemClick;
            private const int VIEW_CLAIMS_DESKTOP_ITEM = 0;
            private const int VIEW_PPM_DESKTOP_ITEM = 1;
            private const int VIEW_DASHBOARD_ITEM = 2;
            private const int VIEW_EMPTY_FILLER_ITEM = 3;

            public HomeListAdapter()
            {

            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder;

                switch (viewType)
                {
                    case VIEW_CLAIMS_DESKTOP_ITEM:
                        var claimsDesktopItemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_claimsdesktop_list_item, parent, false);
                        // Holders report their position through OnClick.
                        viewHolder = new Home_ClaimsDesktopViewHolder(claimsDesktopItemView, OnClick);
                        break;
                    case VIEW_PPM_DESKTOP_ITEM:
                        var ppmDesktopItemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_ppmdesktop_list_item, parent, false);
                        viewHolder = new Home_PPMDesktopViewHolder(ppmDesktopItemView, OnClick);
                        break;
                    case VIEW_DASHBOARD_ITEM:
                        var dashboardItemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_dashboard_list_item, parent, false);
                        viewHolder = new Home_DashboardViewHolder(dashboardItemView, OnClick);
                        break;
                    case VIEW_EMPTY_FILLER_ITEM:
                        var fillerItemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.empty_filler_list_item, parent, false);
                        viewHolder = new Empty_FillerViewHolder(fillerItemView);
                        break;
                    default:
                        var headerView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.home_header_list_item, parent, false);
                        viewHolder = new Home_HeaderViewHolder(headerView);
                        break;
                }
                return viewHolder;
            }

            /// <summary>
            /// Nothing is bound, because each row's content comes entirely from its layout.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {

            }

            public override int ItemCount
            {
                get
                {
                    // Always three rows: claims desktop, PPM desktop and dashboard.
                    return 3;
                }
            }

            public override int GetItemViewType(int position)
            {
                // Each position shows its feature row, or a filler row when the user lacks that
                // access. For example, a user without PPM access gets a filler at position 1, so
                // the dashboard stays at position 2 and keeps its drawer index.
                int type = 0;

                switch (position)
                {
                    case 0:
                        type = User.Instance.ClaimsDesktopAccess ? VIEW_CLAIMS_DESKTOP_ITEM : VIEW_EMPTY_FILLER_ITEM;
                        break;
                    case 1:
                        type = User.Instance.PPMDesktopAccess ? VIEW_PPM_DESKTOP_ITEM : VIEW_EMPTY_FILLER_ITEM;
                        break;
                    case 2:
                        type = User.Instance.DashboardAccess ? VIEW_DASHBOARD_ITEM : VIEW_EMPTY_FILLER_ITEM;
                        break;
                }
                return type;
            }

            private void OnClick(int position)
            {
                // Clicks are ignored when nothing has subscribed.
                if (ItemClick != null)
                {
                    ItemClick(this, position);
                }
            }
        }
    }
}
