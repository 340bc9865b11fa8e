/*
 * Shows agreement attachments under a toolbar: OnCreate sets the toolbar layout, turns on the up
 * arrow and makes sure exactly one attachments fragment sits in the fragment container. Every menu
 * selection ends in a back press.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

namespace MELBETRA.DROID
{
    [Activity(Label = "Agreement Attachments")]
    public class ClaimsDesktop_AttachmentsActivity : AppCompatActivity
    {
        private Toolbar _toolBar;
        private ClaimsDesktop_AttachmentsFragment _attachmentsFragment;
        private const string FRAGMENT_TAG = "ATTACHMENTS_FRAGMENT";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ToolbarLayout);

            SetToolbar();
            SetFragment();
        }

        /// <summary>
        /// Every menu item, the up arrow included, is treated as a back press, which closes this
        /// screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            OnBackPressed();
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        private void SetToolbar()
        {
            _toolBar = FindViewById<Toolbar>(Resource.Id.ToolBar);

            // If the layout has no ToolBar view, the screen gets no action bar and no up arrow.
            if (_toolBar != null)
            {
                SetSupportActionBar(_toolBar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        private void SetFragment()
        {
            var fragmentManager = FragmentManager;
            // After a recreation the retained fragment is still registered under FRAGMENT_TAG, so
            // looking it up first keeps a second copy from being added on top.
            _attachmentsFragment = (ClaimsDesktop_AttachmentsFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);

            if (_attachmentsFragment == null)
            {
                _attachmentsFragment = new ClaimsDesktop_AttachmentsFragment();
                // RetainInstance keeps the same fragment object across configuration changes,
                // which is what lets the tag lookup above find it.
                _attachmentsFragment.RetainInstance = true;
                fragmentManager.BeginTransaction().Add(Resource.Id.FragmentContainer, _attachmentsFragment, FRAGMENT_TAG).Commit();
            }
        }
    }
}
