/*
 * Hosts the signed-in client's sections in one container behind a navigation drawer. On creation
 * it hides the drawer entries the user has no access to and opens Home. Later drawer choices map
 * back to a section index, and Log out clears the task and restarts at MainActivity.
 * SECTION_ITEM_IDS and SECTION_TAGS are parallel arrays: the same index names a section's drawer
 * entry and its fragment tag.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    /// <summary>
    /// The client's drawer menu: Home, Claims Desktop, PPM Desktop and Dashboard, as the user's
    /// access allows. A section is created on its first selection and later hidden and shown, so it
    /// keeps its state; each section puts its own toolbar up as the action bar.
    /// </summary>
    [Activity(Label = "")]
    public class Client_MenuActivity : AppCompatActivity
    {
        /// <summary>
        /// Must stay in the same order as SECTION_TAGS and the cases in CreateSection.
        /// </summary>
        static readonly int[] SECTION_ITEM_IDS = { Resource.Id.nav_home, Resource.Id.nav_claims_desktop, Resource.Id.nav_ppm_desktop, Resource.Id.nav_dashboard };
        // The dashboard's pages find their host under "DASHBOARD".
        static readonly string[] SECTION_TAGS = { "HOME", "CLAIMS_DESKTOP", "PPM_DESKTOP", "DASHBOARD" };

        DrawerLayout _drawerLayout;
        NavigationView _navigationView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.client_menu);

            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);

            // Home has no access flag and is always listed; only these three entries depend on the
            // signed-in user.
            _navigationView.Menu.FindItem(Resource.Id.nav_claims_desktop).SetVisible(User.Instance.ClaimsDesktopAccess);
            _navigationView.Menu.FindItem(Resource.Id.nav_ppm_desktop).SetVisible(User.Instance.PPMDesktopAccess);
            _navigationView.Menu.FindItem(Resource.Id.nav_dashboard).SetVisible(User.Instance.DashboardAccess);
            _navigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;

            // When the activity is recreated, the restored sections are found by their tags, so
            // this hides them and shows Home instead of adding duplicates.
            ToggleDrawerSelection(0);
        }

        public override void OnBackPressed()
        {
            // Back first closes an open drawer; it leaves the activity only when the drawer is
            // already closed.
            if (_drawerLayout.IsDrawerOpen(_navigationView))
            {
                _drawerLayout.CloseDrawer(_navigationView);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Each section calls this with its own toolbar. SyncState makes the toggle icon match
        /// whether the drawer is open at that moment.
        /// </summary>
        public void SetUpToolbar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SetSupportActionBar(toolbar);
            var drawerToggle = new ActionBarDrawerToggle(this, _drawerLayout, toolbar, Resource.String.drawer_open, Resource.String.drawer_close);
            _drawerLayout.AddDrawerListener(drawerToggle);
            drawerToggle.SyncState();
        }

        /// <summary>
        /// Shows section index (0 Home, 1 Claims Desktop, 2 PPM Desktop, 3 Dashboard) and checks its
        /// drawer entry.
        /// </summary>
        public void ToggleDrawerSelection(int index)
        {
            _navigationView.SetCheckedItem(SECTION_ITEM_IDS[index]);
            _drawerLayout.CloseDrawer(_navigationView);

            var transaction = FragmentManager.BeginTransaction();
            // Every other existing section is hidden rather than removed, so its views and state
            // survive until a later Show.
            for (int i = 0; i < SECTION_TAGS.Length; i++)
            {
                var section = FragmentManager.FindFragmentByTag(SECTION_TAGS[i]);
                if (section != null && i != index)
                {
                    transaction.Hide(section);
                }
            }

            var selectedSection = FragmentManager.FindFragmentByTag(SECTION_TAGS[index]);
            if (selectedSection == null)
            {
                // The tag added here is what FindFragmentByTag finds next time, so each section is
                // created at most once per fragment manager.
                transaction.Add(Resource.Id.client_menu_container, CreateSection(index), SECTION_TAGS[index]);
            }
            else
            {
                transaction.Show(selectedSection);
            }
            transaction.Commit();
        }

        static Fragment CreateSection(int index)
        {
            // Any index other than 1, 2 or 3 falls back to Home.
            switch (index)
            {
                case 1:
                    return new ClaimsDesktop_ListFragment();
                case 2:
                    return new PPMDesktop_ListFragment();
                case 3:
                    return new Dashboard_ViewPagerFragment();
                default:
                    return new HomeFragment();
            }
        }

        void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            if (e.MenuItem.ItemId == Resource.Id.nav_log_out)
            {
                User.Instance.Logout();
                var intent = new Intent(this, typeof(MainActivity));
                // NewTask with ClearTask removes this activity and everything under it, so Back
                // from the start screen cannot return to the signed-out menu.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                StartActivity(intent);
            }
            else
            {
                // The item's id is mapped back to its section index; for example, nav_ppm_desktop
                // gives 2.
                ToggleDrawerSelection(Array.IndexOf(SECTION_ITEM_IDS, e.MenuItem.ItemId));
            }
        }
    }
}
