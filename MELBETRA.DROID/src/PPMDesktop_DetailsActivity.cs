/*
 * Shows the details of one Agreement, which arrives as XML in the launching intent's
 * "AGREEMENT_XML" extra, inside a fragment placed in a generic container layout. OnCreate sets the
 * layout, the toolbar and the agreement, then attaches the fragment. The fragment is built from
 * that agreement, so it has to come last. Choosing the notes menu option serializes the agreement
 * back to XML under the same extra key and opens the notes activity. Every other menu item,
 * including the toolbar's up arrow, goes back.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using MELBETRA.PortableLibrary;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MELBETRA.DROID
{
    [Activity(Label = "PPM History")]
    public class PPMDesktop_DetailsActivity : AppCompatActivity
    {
        // UI Views
        private Toolbar _toolBar;

        // Model data
        private Agreement _agreement;

        // Fragment data
        private PPMDesktop_DetailsFragment _detailsFragment;
        /// <summary>
        /// Tag used to find the retained fragment again after the activity is recreated, so that a
        /// second copy is not added.
        /// </summary>
        private const string FRAGMENT_TAG = "PPM_DETAILS_FRAGMENT";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Activity_Fragment);
            // Must follow SetContentView, because it looks up the toolbar view in that layout.
            SetToolbar();
            SetAgreement();
            SetFragment();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.PPMDesktop_DetailsOptionsMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.NotesMenuOption:
                    // Convert the selected option object to an XML string
                    var intent = new Intent();
                    var xmlSerializer = new XmlSerializer(typeof(Agreement));

                    string agreementXml;
                    using (StringWriter sw = new StringWriter())
                    {
                        using (XmlWriter xw = XmlWriter.Create(sw))
                        {
                            xmlSerializer.Serialize(xw, _agreement);
                            agreementXml = sw.ToString();
                        }
                    }

                    // Go to the notes history activity
                    intent.SetClass(this, typeof(PPMDesktop_NotesActivity));
                    // This is the same key that SetAgreement here and the notes activity read, so
                    // both screens decode the same XML form of Agreement.
                    intent.PutExtra("AGREEMENT_XML", agreementXml);
                    StartActivity(intent);
                    break;

                default:
                    // Any other item, such as the up arrow enabled in SetToolbar, closes this
                    // screen.
                    OnBackPressed();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void SetAgreement()
        {
            // There is no fallback here. If the extra is absent or is not valid Agreement XML,
            // deserialization throws and OnCreate fails.
            string agreementXml = Intent.GetStringExtra("AGREEMENT_XML");

            _agreement = new Agreement();
            var xmlSerializer = new XmlSerializer(typeof(Agreement));
            _agreement = (Agreement)xmlSerializer.Deserialize(new StringReader(agreementXml));
        }

        private void SetFragment()
        {
            // Attach the selected fragment
            FragmentManager fragmentManager = FragmentManager;
            _detailsFragment = (PPMDesktop_DetailsFragment)fragmentManager.FindFragmentByTag(FRAGMENT_TAG);
            // This is null only on first creation. After a configuration change the retained
            // fragment is found by tag and kept with the agreement it was first built from.
            if (_detailsFragment == null)
            {
                _detailsFragment = PPMDesktop_DetailsFragment.NewInstance(_agreement);
                _detailsFragment.RetainInstance = true;
                fragmentManager.BeginTransaction().Replace(Resource.Id.FragmentContainer, _detailsFragment, FRAGMENT_TAG).Commit();
            }
        }

        private void SetToolbar()
        {
            // Setup our toolbar
            _toolBar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            // The layout may lack a toolbar, and then no action bar or up arrow is set.
            if (_toolBar != null)
            {
                SetSupportActionBar(_toolBar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }
    }
}
