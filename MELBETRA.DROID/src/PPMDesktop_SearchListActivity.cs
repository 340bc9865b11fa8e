/*
 * Hosts a search list fragment in the generic fragment container layout, and adds it only when the
 * fragment manager does not already hold one under its tag.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;

namespace MELBETRA.DROID
{
    [Activity (Label = "")]
    public class PPMDesktop_SearchListActivity : AppCompatActivity
	{
        private PPMDesktop_SearchListFragment _searchListFragment;
        private const string FRAGMENT_TAG = "SEARCH_LIST_FRAGMENT";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Activity_Fragment);
            SetFragment();
        }

        private void SetFragment()
        {
            FragmentManager fragmentManager = FragmentManager;
            // After recreation the retained fragment is found by tag and kept, so it is not added
            // twice.
            _searchListFragment = (PPMDesktop_SearchListFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);
            if (_searchListFragment == null)
            {
                _searchListFragment = new PPMDesktop_SearchListFragment();
                _searchListFragment.RetainInstance = true;
                // Adds the fragment to the container and commits under the tag used by the lookup
                // above.
                fragmentManager.BeginTransaction().Add(Resource.Id.FragmentContainer, _searchListFragment, FRAGMENT_TAG).Commit();
            }
        }
    }
}
