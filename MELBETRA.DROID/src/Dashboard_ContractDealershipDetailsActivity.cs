/*
 * Shows the top product groups for one contract period. OnCreate inflates the layout, makes the
 * toolbar the action bar with an Up arrow, and then places one details fragment in the
 * fragmentLayout container; that fragment reads its selection from this activity's intent.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Views;

namespace MELBETRA.DROID
{
    [Activity(Label = "")]
    public class Dashboard_ContractDealershipDetailsActivity : AppCompatActivity
    {
        #region Fields
            private Android.Support.V7.Widget.Toolbar _toolBar;
            private Dashboard_ContractDealershipDetailsFragment _contractDealershipDetailsFragment;
            /// <summary>
            /// The fragment is added and looked up under this tag, so a recreated activity finds
            /// the fragment it already holds instead of adding a second one.
            /// </summary>
            private const string FRAGMENT_TAG = "CONTRACT_DEALERSHIP_DETAILS_FRAGMENT";
        #endregion
        #region Base Overrides
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.Dashboard_ContractDealershipDetails);
                SetToolbar();
                SetFragment();
            }
        #endregion
        #region Set Layout
            public override bool OnOptionsItemSelected(IMenuItem item)
            {
                // Every menu item, the Up arrow included, is treated as a back press.
                OnBackPressed();
                return base.OnOptionsItemSelected(item);
            }
            /// <summary>
            /// Sets the toolbar.
            /// </summary>
            private void SetToolbar()
            {
                _toolBar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                // A layout without this toolbar id leaves the activity with no action bar and no
                // Up arrow.
                if (_toolBar != null)
                {
                    SetSupportActionBar(_toolBar);
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }
            }
        #endregion
        #region Set Fragment
            /// <summary>
            /// Sets the fragment, adding it to the activity if need be, or storing the reference for later retrieval.
            /// </summary>
            private void SetFragment()
            {
                FragmentManager fm = FragmentManager;
                _contractDealershipDetailsFragment = (Dashboard_ContractDealershipDetailsFragment)fm.FindFragmentByTag(FRAGMENT_TAG);
                if (_contractDealershipDetailsFragment == null)
                {
                    _contractDealershipDetailsFragment = new Dashboard_ContractDealershipDetailsFragment();
                    // The fragment is kept across configuration changes, so its loaded rows and
                    // page number outlive a rotation and it does not fetch again.
                    _contractDealershipDetailsFragment.RetainInstance = true;
                    fm.BeginTransaction().Add(Resource.Id.fragmentLayout, _contractDealershipDetailsFragment, FRAGMENT_TAG).Commit();
                }
            }
        #endregion
    }
}
