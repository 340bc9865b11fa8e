/*
 * Hosts the search list fragment in a plain fragment layout with no toolbar of its own; OnCreate
 * sets the layout and then makes sure one search list fragment sits in the container.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;

using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    [Activity(Label = "")]
    public class ClaimsDesktop_SearchListActivity : AppCompatActivity
    {
        private ClaimsDesktop_SearchListFragment _searchListFragment;
        private const string FRAGMENT_TAG = "SEARCH_LIST_FRAGMENT";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.FragmentLayout);

            SetFragment();
        }

        private void SetFragment()
        {
            var fragmentManager = FragmentManager;
            // After a recreation, a retained fragment already registered under FRAGMENT_TAG is
            // reused, so only a first start adds one.
            _searchListFragment = (ClaimsDesktop_SearchListFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);

            if (_searchListFragment == null)
            {
                _searchListFragment = new ClaimsDesktop_SearchListFragment();
                _searchListFragment.RetainInstance = true;
                fragmentManager.BeginTransaction().Add(Resource.Id.FragmentContainer, _searchListFragment, FRAGMENT_TAG).Commit();
            }
        }
    }
}
