/*
 * Hosts a single search results fragment under a toolbar with an up arrow; the fragment is added
 * once and retained across recreation. Every menu selection ends in a back press.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;

using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    [Activity(Label = "More Results")]
    public class ClaimsDesktop_SearchResultsActivity : AppCompatActivity
    {
        private Toolbar _toolBar;
        private ClaimsDesktop_SearchResultsFragment _searchResultsFragment;
        private const string FRAGMENT_TAG = "SEARCH_RESULTS_FRAGMENT";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ToolbarLayout);

            SetToolbar();
            SetFragment();
        }

        /// <summary>
        /// Any item, the up arrow included, is handled as back, closing this screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            OnBackPressed();
            return base.OnOptionsItemSelected(item);
        }

        private void SetToolbar()
        {
            _toolBar = FindViewById<Toolbar>(Resource.Id.ToolBar);

            if (_toolBar != null)
            {
                SetSupportActionBar(_toolBar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        private void SetFragment()
        {
            var fragmentManager = FragmentManager;
            // Looking up the tag first means a recreation reuses the retained fragment instead of
            // stacking a second one in the container.
            _searchResultsFragment = (ClaimsDesktop_SearchResultsFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);

            if (_searchResultsFragment == null)
            {
                _searchResultsFragment = new ClaimsDesktop_SearchResultsFragment();
                // RetainInstance keeps the same fragment object across configuration changes,
                // which is why the tag lookup can find it.
                _searchResultsFragment.RetainInstance = true;
                fragmentManager.BeginTransaction().Add(Resource.Id.FragmentContainer, _searchResultsFragment, FRAGMENT_TAG).Commit();
            }
        }
    }
}
