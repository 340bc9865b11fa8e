/*
 * Shows one contract's details in a retained fragment under a toolbar with an up arrow, and opens
 * a chart dialog from the options menu. OnCreate must set the layout first, because SetToolbar and
 * SetFragment look up a view and a container in it. The chart dialog is seeded from the details
 * fragment's selectedTab and selectedDetails, so it reflects what was picked there.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

namespace MELBETRA.DROID
{

    [Activity(Label = "")]
    public class Dashboard_ContractDetailsActivity : AppCompatActivity
    {
        Toolbar _toolBar;

        Dashboard_ContractDetailsFragment _contractDetailsFragment;
        /// <summary>
        /// The details fragment is added under this tag, and SetFragment uses it to find that
        /// fragment again when the activity is recreated.
        /// </summary>
        private const string FRAGMENT_TAG = "CONTRACT_DETAILS_FRAGMENT";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Dashboard_ContractDetails);
            SetToolbar();
            SetFragment();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Any item other than the chart action, including the toolbar's up arrow, leads back
            // out of the activity.
            switch (item.ItemId)
            {
                case Resource.Id.viewChart:
                    Dashboard_ContractDetailsChartFragmentDialog chartFragment = new Dashboard_ContractDetailsChartFragmentDialog();
                    chartFragment.selectedTab = _contractDetailsFragment.selectedTab;
                    chartFragment.selectedDetails = _contractDetailsFragment.selectedDetails;
                    // Retained like the details fragment, so an open dialog keeps the selections
                    // copied into it across recreation.
                    chartFragment.RetainInstance = true;

                    var transaction = FragmentManager.BeginTransaction();
                    transaction.SetTransition(Android.App.FragmentTransit.FragmentOpen);
                    // Added into the activity's root content view rather than into a layout
                    // container, so the dialog sits over the whole content area.
                    transaction.Add(Android.Resource.Id.Content, chartFragment, "CONTRACT_DETAILS_CHART_DIALOG").Commit();
                    break;

                default:
                    OnBackPressed();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.Dashboard_ContractDetails, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        #region Setup

        private void SetToolbar()
        {
            _toolBar = FindViewById<Toolbar>(Resource.Id.toolBarTop);

            // If the layout has no toolbar view, no action bar is set and no up arrow is shown.
            if (_toolBar != null)
            {
                SetSupportActionBar(_toolBar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        private void SetFragment()
        {
            FragmentManager fragmentManager = FragmentManager;
            // Reuses a fragment already registered under the tag, so a recreated activity does not
            // add a second copy on top of the retained one.
            _contractDetailsFragment = (Dashboard_ContractDetailsFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);

            if (_contractDetailsFragment == null)
            {
                _contractDetailsFragment = new Dashboard_ContractDetailsFragment();
                _contractDetailsFragment.RetainInstance = true;

                fragmentManager.BeginTransaction().Add(Resource.Id.fragmentList, _contractDetailsFragment, FRAGMENT_TAG).Commit();
            }
        }

        #endregion
    }
}
