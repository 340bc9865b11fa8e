/*
 * Hosts the dealership locator screen. OnCreate inflates the layout, installs the toolbar as the
 * action bar, then attaches the locator fragment. The fragment is looked up by tag before a new
 * one is created. After a configuration change, this reuses the instance the fragment manager
 * restored instead of adding a second copy on top.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    [Activity(Label = "Dealership Locator")]
    public class Customer_DealershipLocatorActivity : AppCompatActivity
    {
        #region Data

        Toolbar _toolBar;
        Customer_DealershipLocatorFragment _dealershipLocatorFragment;
        const string FRAGMENT_TAG = "DEALERSHIP_LOCATOR_FRAGMENT";

        #endregion

        #region Lifecycle Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Customer_DealershipLocatorLayout);

            // This must run after SetContentView, because FindViewById searches the inflated
            // layout.
            SetToolbar();

            SetFragment();
        }

        #endregion

        #region Methods

        private void SetToolbar()
        {
            _toolBar = FindViewById<Toolbar>(Resource.Id.toolBarCustomer_DealershipLocator);

            // If the layout lacks the toolbar id, no action bar is installed and SupportActionBar
            // is never touched.
            if (_toolBar != null)
            {
                SetSupportActionBar(_toolBar);

                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        private void SetFragment()
        {
            var fragmentManager = FragmentManager;

            _dealershipLocatorFragment = (Customer_DealershipLocatorFragment)
                fragmentManager.FindFragmentByTag(FRAGMENT_TAG);

            if (_dealershipLocatorFragment is null)
            {
                _dealershipLocatorFragment = new Customer_DealershipLocatorFragment();

                fragmentManager.BeginTransaction()
                    .Add(Resource.Id.frameLayoutCustomer_DealershipLocatorContent,
                        _dealershipLocatorFragment, FRAGMENT_TAG)
                    .Commit();
            }
        }

        #endregion
    }
}
