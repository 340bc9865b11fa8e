/*
 * Hosts the dashboard screen, which has its own toolbar in place of the activity's, a tab layout
 * tied to a view pager of dashboard pages, a bottom toolbar showing an update time, and buttons to
 * open the filter dialog or clear the filter. Pages find this fragment by tag and call
 * UpdateToolBarBottom when they start and finish loading. Clearing the filter, or a dialog
 * dismissal reported to OnDismiss, ends in ResetData. ResetData discards the pages and installs a
 * new pager adapter, so each page is built again from scratch, and then syncs the clear button
 * with the filter.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    public class Dashboard_ViewPagerFragment : Fragment, IDialogInterfaceOnDismissListener
    {
        Toolbar _toolBarBottom;
        TabLayout _tabLayout;
        ViewPager _viewPager;
        View _rootView;
        
        FloatingActionButton _clearFilterFloatingActionButton;

        Dashboard_FilterDialogFragment _dashboardFilterDialog;
        DashboardFragmentPagerAdapter _dashboardPagerAdapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Pages are managed by the support fragment manager, so the host activity must be a
            // support FragmentActivity.
            _dashboardPagerAdapter = new DashboardFragmentPagerAdapter(((Android.Support.V4.App.FragmentActivity)Activity).SupportFragmentManager, Activity);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Dashboard_ViewPagerFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetHasOptionsMenu(true);
            _rootView = view;

            SetUpToolBar(view);
            SetUpToolBarBottom(view);
            SetViewPager(view);
            SetTabLayout(view);
            SetFloatingActionButtons(view);
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
            }
            else
            {
                // Update any UI or menus that need to be redone (i.e setting active item color on DrawerLayout).
                SetUpToolBar(_rootView);
            }
        }

        void SetUpToolBar(View view)
        {
            // The activity's own toolbar is hidden and the toolbar in this fragment's layout is
            // handed to Client_MenuActivity, which the host must be; this runs again when the
            // fragment is shown after being hidden.
            Activity.FindViewById(Resource.Id.toolBar).Visibility = ViewStates.Gone;

            Toolbar toolBar = (Toolbar)view.FindViewById(Resource.Id.toolBar);
            Activity.SetTitle(Resource.String.dashboard_fragment_title);
            ((Client_MenuActivity)Activity).SetUpToolbar(toolBar);
        }

        void SetUpToolBarBottom(View view)
        {
            _toolBarBottom = (Toolbar)view.FindViewById(Resource.Id.toolBarBottom);
        }

        void SetViewPager(View view)
        {
            _viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
            // Replaces the adapter made in OnCreate with a fresh one for each new view.
            _dashboardPagerAdapter = new DashboardFragmentPagerAdapter(((Android.Support.V4.App.FragmentActivity)Activity).SupportFragmentManager, Activity);
            _viewPager.Adapter = _dashboardPagerAdapter;
        }

        void SetTabLayout(View view)
        {
            _tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            _tabLayout.SetupWithViewPager(_viewPager);
        }

        void SetFloatingActionButtons(View view)
        {
            FloatingActionButton filterFloatingActionButton = view.FindViewById<FloatingActionButton>(Resource.Id.filterFloatingActionButton);
            _clearFilterFloatingActionButton = view.FindViewById<FloatingActionButton>(Resource.Id.clearFilterFloatingActionButton);

            filterFloatingActionButton.Click += FilterFloatingActionButton_Click;
            _clearFilterFloatingActionButton.Click += ClearFilterFloatingActionButton_Click;

            // The clear button is shown only while a filter is set; its current visibility is
            // checked so that Hide or Show runs only on a change.
            if (User.Instance.DashboardFilter == null && _clearFilterFloatingActionButton.Visibility == ViewStates.Visible)
            {
                _clearFilterFloatingActionButton.Hide();
            }
            else if (User.Instance.DashboardFilter != null && _clearFilterFloatingActionButton.Visibility == ViewStates.Invisible)
            {
                _clearFilterFloatingActionButton.Show();
            }
        }

        void ResetData()
        {
            // Pages are cleared through the old adapter before it is dropped, and the new adapter
            // builds new pages whose data starts empty, so each page fetches again when its view
            // is created.
            _dashboardPagerAdapter.ClearAllFragments(((Android.Support.V4.App.FragmentActivity)Activity).SupportFragmentManager);
            _dashboardPagerAdapter = null;

            // Create a new adapter to clear all prior data.
            _dashboardPagerAdapter = new DashboardFragmentPagerAdapter(((Android.Support.V4.App.FragmentActivity)Activity).SupportFragmentManager, Activity);
            _viewPager.Adapter = _dashboardPagerAdapter;

            // Returns to the first tab, which requires the tab layout to have at least one tab.
            _tabLayout.GetTabAt(0).Select();

            if (User.Instance.DashboardFilter == null)
                _clearFilterFloatingActionButton.Hide();
            else if (User.Instance.DashboardFilter != null)
                _clearFilterFloatingActionButton.Show();
        }

        public void OnDismiss(IDialogInterface dialog)
        {
            ResetData();
        }

        /// <summary>
        /// Called by pages with true when a fetch starts and false when it ends. Once a fetch has
        /// finished, a filter that does not keep updating shows its report date as "MMM dd, yyyy";
        /// otherwise the current local time is shown with seconds and AM/PM.
        /// </summary>
        public void UpdateToolBarBottom(bool isUpdating)
        {
            string updateText = string.Empty;

            if (isUpdating)
            {
                updateText = "Updating...";
            }
            else
            {
                if (User.Instance.DashboardFilter != null && !User.Instance.DashboardFilter.KeepUpdated)
                {
                    updateText = string.Format("Updated Through:\n{0}", User.Instance.DashboardFilter.ReportDate.ToString("MMM dd, yyyy"));
                }
                else
                {
                    updateText = string.Format("Updated:\n{0}", DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt"));
                }
            }

            _toolBarBottom.FindViewById<Android.Widget.TextView>(Resource.Id.dateTextView).Text = updateText;
        }

        void ClearFilterFloatingActionButton_Click(object sender, System.EventArgs e)
        {
            // The filter is cleared first, so ResetData hides the clear button and the rebuilt
            // pages see no filter.
            User.Instance.DashboardFilter = null;
            ResetData();
        }

        void FilterFloatingActionButton_Click(object sender, System.EventArgs e)
        {
            // A new dialog is created on each tap and shown as a child fragment under the tag
            // DASHBOARD_FILTER_DIALOG.
            _dashboardFilterDialog = new Dashboard_FilterDialogFragment();
            _dashboardFilterDialog.Show(ChildFragmentManager, "DASHBOARD_FILTER_DIALOG");
        }
    }
}
