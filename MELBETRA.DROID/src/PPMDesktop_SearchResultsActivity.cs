/*
 * Hosts the search results fragment under a toolbar whose up button acts as Back. The fragment is
 * first looked up by tag and is created only if it is not found. It is also retained across
 * configuration changes, so a recreated activity reuses the existing instance instead of adding a
 * second one.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Support.V4.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;

using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    [Activity(Label = "More Results")]
    public class PPMDesktop_SearchResultsActivity : AppCompatActivity
    {
        #region Variables and Objects

        //  Views
        Android.Support.V7.Widget.Toolbar _toolBar;


        //  Fragments
        PPMDesktop_SearchResultsFragment _searchResultsFragment;
        /// <summary>
        /// Used both to look up an existing fragment and to add a new one, so the two uses must
        /// match.
        /// </summary>
        const string FRAGMENT_TAG = "SEARCH_RESULTS_FRAGMENT"; 

        #endregion



        #region Activity Lifecycle
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            //  SET VIEW
            SetContentView(Resource.Layout.PPMDesktop_SearchResultsActivity);


            //  INIT INTERFACE
            SetToolbar();
            SetFragment();
		}


        /// <summary>
        /// Every menu item, not just the up arrow, is handled as Back.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
		{
            OnBackPressed();

            return base.OnOptionsItemSelected(item);
		}

        #endregion


        #region Interface
		
        private void SetToolbar()
        {
            _toolBar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarMain);

            // When the layout has no toolbar, no support action bar is set here and no up button
            // is shown.
            if (_toolBar != null)
            {
                SetSupportActionBar(_toolBar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }


        private void SetFragment()
        {
            var fragmentManager = FragmentManager;
            _searchResultsFragment = (PPMDesktop_SearchResultsFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);  

            //  check if fragment has not been created
            if (_searchResultsFragment == null)
            {
                _searchResultsFragment = new PPMDesktop_SearchResultsFragment();
                // A retained fragment survives activity recreation, which is why the tag lookup
                // can return it.
                _searchResultsFragment.RetainInstance = true;

                fragmentManager.BeginTransaction()
                    .Add(Resource.Id.fragmentReplacer, _searchResultsFragment, FRAGMENT_TAG)
                    .Commit();
            }
        }
        #endregion

    }
}
