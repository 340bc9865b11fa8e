/*
 * Shows the details of one agreement, which arrives as XML in the AGREEMENT_XML intent extra.
 * OnCreate deserializes it before building the details fragment, because the fragment is made from
 * the agreement object. The options menu opens the attachments or notes screen and passes the
 * agreement on by serializing it back to XML under the same extra key, so each screen in the chain
 * reads it the same way.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;

using System.Xml;
using System.Xml.Serialization;
using System.IO;

using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    [Activity(Label = "Claim History")]
    public class ClaimsDesktop_DetailsActivity : AppCompatActivity
    {
        private Toolbar _toolBar;
        private Agreement _agreement;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ToolbarLayout);

            SetToolbar();
            SetAgreement();
            SetFragment();
        }

        public override View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
        {
            return base.OnCreateView(parent, name, context, attrs);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Supplies the menu items whose ids OnOptionsItemSelected switches on.
            MenuInflater.Inflate(Resource.Menu.OptionsLayout, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// The attachments and notes items share the serialization path and differ only in the
        /// target activity; any other item, the up arrow included, acts as a back press.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.actionAttachments:
                case Resource.Id.actionNotes:
                    XmlSerializer serializer = new XmlSerializer(typeof(Agreement));

                    string agreementXml;
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                        {
                            serializer.Serialize(xmlWriter, _agreement);
                            agreementXml = stringWriter.ToString();
                        }
                    }
                    Intent intent = new Intent();
                    if (item.ItemId == Resource.Id.actionAttachments)
                    {
                        intent.SetClass(this, typeof(ClaimsDesktop_AttachmentsActivity));
                    }
                    else if (item.ItemId == Resource.Id.actionNotes)
                    {
                        intent.SetClass(this, typeof(ClaimsDesktop_NotesActivity));
                    }
                    // The receiving activity reads this key in its own SetAgreement, so the name
                    // must match on both sides.
                    intent.PutExtra("AGREEMENT_XML", agreementXml);
                    StartActivity(intent);
                    break;
                default:
                    OnBackPressed();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void SetAgreement()
        {
            // Must run before SetFragment, which builds the fragment from _agreement.
            string agreementXml = Intent.GetStringExtra("AGREEMENT_XML");
            _agreement = new Agreement();
            XmlSerializer serializer = new XmlSerializer(typeof(Agreement));
            _agreement = (Agreement)serializer.Deserialize(new StringReader(agreementXml));
        }

        private void SetFragment()
        {
            ClaimsDesktop_DetailsFragment detailsFragment = ClaimsDesktop_DetailsFragment.NewInstance(_agreement);
            detailsFragment.RetainInstance = true;
            // Replace swaps out whatever sits in the container, so each OnCreate, a recreation
            // included, ends with one fresh fragment built from the agreement just read.
            FragmentManager.BeginTransaction().Replace(Resource.Id.FragmentContainer, detailsFragment).Commit();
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
    }
}
