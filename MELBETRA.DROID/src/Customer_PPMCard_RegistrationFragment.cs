/*
 * Shows one card screen for an agreement passed in the hosting activity's intent. Depending on
 * state, the screen is a registration view for scanning or typing a maintenance card number, a
 * pass view with a QR code and a flippable back side, or a full-height loading view while card
 * artwork downloads. The fragment holds the state in `_agreement`, `_maintenanceCard`,
 * `_isLoading` and `_isRegistered`, and the nested adapter reads those fields directly to choose
 * and fill its single item. When a download or registration finishes on the UI context, the
 * fragment updates the flags and notifies the adapter, so the item is rebound with a new view
 * type. `SetAgreement` must run before any view setup because the bindings dereference
 * `_agreement.Contract`.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Gms.Common.Apis;
using Com.Syncfusion.Barcode;
using Com.Syncfusion.Barcode.Enums;
using MELBETRA.PortableLibrary;
namespace MELBETRA.DROID
{
    public class Customer_PPMCard_RegistrationFragment : Android.App.Fragment
    {
        /// <summary>
        /// Recreated by `SetProgressDialog` for each long operation, then hidden by that
        /// operation's continuation.
        /// </summary>
        private ProgressDialog _progressDialog;
        private Android.Support.V7.Widget.Toolbar _toolBarBottom;
        private Android.Support.V7.Widget.RecyclerView _recyclerView;
        private Android.Support.V7.Widget.RecyclerView.LayoutManager _layoutManager;
        private PPMCardRegistrationAdapter _adapter;
        /// <summary>
        /// Filled in `OnCreate` from the intent's XML, or a default `Agreement` when that fails;
        /// both adapters read it directly.
        /// </summary>
        private Agreement _agreement;
        /// <summary>
        /// Stays null until the download completes, and binding skips the strip image and card
        /// colours while it is null.
        /// </summary>
        private MaintenanceCard _maintenanceCard;
        /// <summary>
        /// Each registration or wallet call replaces this, so the dismiss handler cancels only the
        /// most recently started operation.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set true for the whole download so `GetItemViewType` shows the loading view, which wins
        /// over the registration state, and so a second `RefreshData` during a download does
        /// nothing.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Starts from whether the contract already carries a card number, and becomes true after a
        /// successful registration; it selects pass or registration view.
        /// </summary>
        private bool _isRegistered;

        /// <summary>
        /// These two constants appear only as the campaign suffix of the link built in `LoadJWT`.
        /// </summary>
        private const string ISSUER_ID = "3166609323253643082";
        private const string LOYALTY_CLASS_ID = "01_PPMCARDCLASS";

        /// <summary>
        /// Must equal the request code passed in `ScanCardNumberButton_Click`, because
        /// `OnActivityResult` acts only on this code.
        /// </summary>
        private const int VISION_BARCODE_CAPTURE_REQUEST_CODE = 0;
        /// <summary>
        /// Extra key under which the scanner activity returns the decoded value.
        /// </summary>
        private const string VISION_BARCODE_CAPTURE_RESULT_TAG = "SCANNED_BARCODE";

        /// <summary>
        /// Ties the runtime permission request in `OnItemClick` to the call placed in
        /// `OnRequestPermissionsResult`.
        /// </summary>
        private const int PERMISSION_CALL_PHONE_REQUEST_CODE = 1;

        public Agreement Agreement
        {
            get
            {
                return _agreement;
            }
        }

        /// <summary>
        /// The agreement is loaded here, before the view exists, so `RefreshData` and the first
        /// bind in `OnViewCreated` can read it; `_isLoading` starts false so that first refresh is
        /// not skipped.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _isLoading = false;
            SetAgreement();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Customer_PPMCard_Registration, container, false);
        }

        /// <summary>
        /// Only scanner results are handled; the result of the wallet intent started with code 1 in
        /// `LoadJWT` falls through unhandled.
        /// </summary>
        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == VISION_BARCODE_CAPTURE_REQUEST_CODE)
            {
                if (resultCode == Result.Ok)
                {
                    try
                    {
                        // A result without an extras bundle throws here and the catch below drops
                        // it, so nothing is registered.
                        string scannedValue = data.Extras.GetString(VISION_BARCODE_CAPTURE_RESULT_TAG);
                        // An empty scan is ignored rather than sent for registration.
                        if (scannedValue != string.Empty)
                        {
                            RegisterMaintenanceCard(scannedValue);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The toolbar is looked up before the list because binding toggles its visibility.
        /// `RefreshData` runs last and sets `_isLoading` synchronously, so by the list's first
        /// layout the single item is already the loading view.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetToolBarBottom(view);
            SetRecyclerView(view);
            SetButtons(view);
            RefreshData();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case PERMISSION_CALL_PHONE_REQUEST_CODE:
                    // Only one permission is requested with this code, so index 0 is its result;
                    // an interrupted request has none. On a grant, the call the user asked for
                    // earlier is placed.
                    if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                    {
                        Intent callIntent = new Intent(Intent.ActionCall);
                        callIntent.SetData(Android.Net.Uri.Parse("tel:" + _agreement.Contract.DealerPhone));
                        Activity.StartActivity(callIntent);
                    }
                    return;
            }
        }

        /// <summary>
        /// Reads the agreement from the `AGREEMENT_XML` string extra. DTDs are rejected and no
        /// resolver is set, so the XML cannot pull in outside entities. Any failure, including a
        /// missing extra, which makes `StringReader` throw, falls back to an empty `Agreement`.
        /// </summary>
        private void SetAgreement()
        {
            string agreementXml = Activity.Intent.GetStringExtra("AGREEMENT_XML");
            XmlSerializer serializer = new XmlSerializer(typeof(Agreement));
            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                _agreement = (Agreement)serializer.Deserialize(XmlReader.Create(new StringReader(agreementXml), readerSettings));
            }
            catch (Exception)
            {
                _agreement = new Agreement();
            }
            // A non-empty card number means the card is already registered, so the pass view is
            // shown; for example, an empty value leads to the registration view.
            _isRegistered = _agreement.Contract.SRPCardNumber != string.Empty;
        }

        /// <summary>
        /// Back and outside taps cannot close the dialog, so the Cancel button is the only way out.
        /// Its empty handler works because the dialog dismisses itself on a button click, which
        /// raises `DismissEvent` and cancels the token.
        /// </summary>
        private void SetProgressDialog(string message)
        {
            _progressDialog = new ProgressDialog(Activity);
            _progressDialog.SetMessage(message);
            _progressDialog.SetCancelable(false);
            _progressDialog.SetCanceledOnTouchOutside(false);
            _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            _progressDialog.Indeterminate = true;
            _progressDialog.SetButton("Cancel", (s, e) => { });
            // `Hide` in the completion paths does not raise this event, so a finished operation's
            // token is not cancelled.
            _progressDialog.DismissEvent += ProgressDialog_DismissEvent;
        }

        private void ProgressDialog_DismissEvent(object sender, EventArgs e)
        {
            // Callers assign `_cancellationTokenSource` right after `Show`, before the user can
            // press Cancel.
            _cancellationTokenSource.Cancel();
        }

        private void SetToolBarBottom(View view)
        {
            _toolBarBottom = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolBarBottom);
        }

        private void SetRecyclerView(View view)
        {
            _recyclerView = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.recyclerView);
            // A vertical list that holds the adapter's single full-screen item.
            _layoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_layoutManager);
            _adapter = new PPMCardRegistrationAdapter(this);
            _recyclerView.SetAdapter(_adapter);
        }

        /// <summary>
        /// The developer button starts the wallet save. A progress dialog runs while a loyalty
        /// object is created, and the string it yields goes to `LoadJWT`.
        /// </summary>
        private void SetButtons(View view)
        {
            ImageButton developerButton = view.FindViewById<ImageButton>(Resource.Id.developerButton);
            developerButton.Click += (s, e) =>
            {
                try
                {
                    SetProgressDialog("Opening Android Pay...");
                    _progressDialog.Show();
                    _cancellationTokenSource = new CancellationTokenSource();
                    // The continuation is marshalled to the UI context because it hides the dialog
                    // and may start an activity. It runs after this `try` has exited, so the catch
                    // covers only failures while starting the call.
                    WalletObjectsManager.CreateLoyaltyObject(_agreement, _cancellationTokenSource).ContinueWith((Task<string> arg) =>
                    {
                        _progressDialog.Hide();
                        LoadJWT(arg.Result);
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch (Exception)
                {
                    ShowDialog("Failed To Open Android Pay", "Please make sure that Android Pay is available on your device.", "OK");
                }
            };
        }

        /// <summary>
        /// The continuation runs on the UI context so `LoadMaintenanceCard` can notify the adapter.
        /// </summary>
        private void RefreshData()
        {
            if (!_isLoading)
            {
                _isLoading = true;
                eBusinessManager.DownloadMaintenanceCard(_agreement).ContinueWith((Task<MaintenanceCard> arg) =>
                {
                    LoadMaintenanceCard(arg.Result);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Both the scan result and the manual entry dialog end here. The number is written into
        /// the agreement before the server call, so after success the rebound pass view and back
        /// rows display it. The boolean outcome goes to `RegistrationComplete`.
        /// </summary>
        private void RegisterMaintenanceCard(string srpCardNumber)
        {
            SetProgressDialog("Registering...");
            _progressDialog.Show();

            // On failure this value stays set even though `_isRegistered` remains false.
            _agreement.Contract.SRPCardNumber = srpCardNumber;
            _cancellationTokenSource = new CancellationTokenSource();
            eBusinessManager.AddCustomerSRPCardNumber(_agreement, srpCardNumber, _cancellationTokenSource).ContinueWith((Task<bool> arg) =>
            {
                RegistrationComplete(arg.Result);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void ShowDialog(string title, string message, string buttonText)
        {
            Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(Activity);
            builder.SetTitle(title);
            builder.SetMessage(message);
            // A null handler leaves the button doing only the default dismiss.
            builder.SetNeutralButton(buttonText, (EventHandler<DialogClickEventArgs>)null);
            builder.Show();
        }

        /// <summary>
        /// Clears the loading flag before notifying, so the adapter's fresh `GetItemViewType` call
        /// returns the pass or registration view in place of the spinner.
        /// </summary>
        private void LoadMaintenanceCard(MaintenanceCard maintenanceCard)
        {
            _isLoading = false;
            _maintenanceCard = maintenanceCard;
            // Position 0 with count 1 covers the adapter's only item.
            _adapter.NotifyItemRangeChanged(0, 1);
        }

        /// <summary>
        /// On success, flipping the flag and notifying item 0 makes the adapter rebuild the item as
        /// the pass view. On failure the registration view stays and a dialog explains.
        /// </summary>
        private void RegistrationComplete(bool success)
        {
            _progressDialog.Hide();
            if (success)
            {
                _isRegistered = true;
                Toast.MakeText(Activity, "Registration Successful", ToastLength.Long).Show();
                _adapter.NotifyItemRangeChanged(0, 1);
            }
            else
            {
                ShowDialog("Registration Failed", "Please contact us for assistance in registering your card.", "OK");
            }
        }

        /// <summary>
        /// An empty string from the loyalty-object call means there is nothing to save. Otherwise
        /// the token is embedded in a deep link, together with the issuer and class constants, and
        /// opened with a view intent.
        /// </summary>
        private void LoadJWT(string jwt)
        {
            if (jwt != string.Empty)
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://pay.app.goo.gl/?link=https://www.android.com/payapp/savetoandroidpay/" + jwt + "&apn=com.google.android.apps.walletnfcrel&amv=930006084&pcampaignid=s2ap_" + ISSUER_ID + "." + LOYALTY_CLASS_ID));
                StartActivityForResult(intent, 1);
            }
            else
            {
                ShowDialog("Save To Android Pay Failed", "Please make sure that Android Pay is available on your device.", "OK");
            }
        }

        /// <summary>
        /// Always holds exactly one item. Its view type is recomputed from the fragment's flags on
        /// every notify, so swapping screens is just a flag change plus a notify.
        /// </summary>
        public class PPMCardRegistrationAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
        {
            /// <summary>
            /// View type codes returned by `GetItemViewType` and switched on in
            /// `OnCreateViewHolder`.
            /// </summary>
            private const int VIEW_REGISTRATION = 0;
            private const int VIEW_PASS = 1;
            private const int VIEW_LOADING = 2;

            private Customer_PPMCard_RegistrationFragment _fragment;

            public PPMCardRegistrationAdapter(Customer_PPMCard_RegistrationFragment fragment)
            {
                _fragment = fragment;
            }

            /// <summary>
            /// Any type other than registration or pass falls to the loading layout.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder;
                if (viewType == VIEW_REGISTRATION)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Customer_PPMCard_RegistrationViewHolder, parent, false);
                    viewHolder = new Customer_PPMCard_RegistrationViewHolder(view);
                }
                else if (viewType == VIEW_PASS)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Customer_PPMCard_PassViewHolder, parent, false);
                    viewHolder = new Customer_PPMCard_PassViewHolder(view);
                }
                else //(viewType == VIEW_LOADING)
                {
                    View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_LoadingViewHolder, parent, false);
                    view.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.background_color)));
                    // The loading view takes the list's height at creation, so the spinner fills
                    // the screen instead of sitting at the top.
                    view.LayoutParameters.Height = parent.Height;
                    viewHolder = new General_LoadingViewHolder(view);
                }
                return viewHolder;
            }

            /// <summary>
            /// Dispatches on the holder's exact runtime type, which follows from the view type
            /// chosen in `GetItemViewType`. Each branch also sets the fragment's bottom toolbar
            /// visibility.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                Agreement agreement = _fragment._agreement;
                MaintenanceCard maintenanceCard = _fragment._maintenanceCard;
                if (holder.GetType() == typeof(Customer_PPMCard_PassViewHolder))
                {
                    Customer_PPMCard_PassViewHolder viewHolder = holder as Customer_PPMCard_PassViewHolder;
                    // A 10-character phone is grouped 3-3-4, for example "1234567890" becomes
                    // "(123)-456-7890"; any other length is shown unchanged.
                    viewHolder.dealershipNumberTextView.Text = agreement.Contract.DealerPhone.Length == 10 ? string.Format("({0})-{1}-{2}", agreement.Contract.DealerPhone.Substring(0, 3), agreement.Contract.DealerPhone.Substring(3, 3), agreement.Contract.DealerPhone.Substring(6, 4)) : agreement.Contract.DealerPhone;
                    viewHolder.makeTextView.Text = agreement.Contract.VehicleMake;
                    viewHolder.modelTextView.Text = agreement.Contract.VehicleModel;
                    viewHolder.yearTextView.Text = agreement.Contract.VehicleYear;
                    viewHolder.barcodeTextView.Text = agreement.Contract.SRPCardNumber;
                    // Child 0 of the flipper is the card front and child 1 is the back; the info
                    // and close buttons switch between them with the flip animations.
                    viewHolder.ppmCardViewFlipper.InAnimation = AnimationUtils.LoadAnimation(_fragment.Activity, Resource.Animation.card_flip_right_in);
                    viewHolder.ppmCardViewFlipper.OutAnimation = AnimationUtils.LoadAnimation(_fragment.Activity, Resource.Animation.card_flip_right_out);
                    viewHolder.closeBackButton.Click += (sender, e) => { viewHolder.ppmCardViewFlipper.DisplayedChild = 0; };
                    viewHolder.informationImageButton.Click += (sender, e) => { viewHolder.ppmCardViewFlipper.DisplayedChild = 1; };

                    // Rows on the card back report their position to `OnItemClick`, which acts on
                    // positions 1 and 2.
                    PPMCardBackAdapter ppmCardBackAdapter = new PPMCardBackAdapter(_fragment);
                    ppmCardBackAdapter.ItemClick += OnItemClick;
                    viewHolder.ppmCardBackRecyclerView.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(_fragment.Activity));
                    viewHolder.ppmCardBackRecyclerView.SetAdapter(ppmCardBackAdapter);
                    // With focus off, the inner list does not claim focus inside the outer one.
                    viewHolder.ppmCardBackRecyclerView.Focusable = false;

                    // The QR code encodes the card number, and `TextSize` 0 drops the caption
                    // under it.
                    SfBarcode barcode = new SfBarcode(_fragment.Activity)
                    {
                        Text = agreement.Contract.SRPCardNumber,
                        Symbology = BarcodeSymbolType.QRBarcode,
                        TextSize = 0
                    };
                    // `XDimension` sets the module width of the QR code.
                    barcode.SymbologySettings = new QRBarcodeSettings()
                    {
                        XDimension = 7
                    };
                    viewHolder.barcodeFrameLayout.AddView(barcode);

                    if (maintenanceCard != null)
                    {
                        // `HighResolution` holds base64 image bytes. They are decoded once for the
                        // buffer and again for its length before being turned into a bitmap.
                        viewHolder.stripImageView.SetImageBitmap(BitmapFactory.DecodeByteArray(Convert.FromBase64String(maintenanceCard.Data.HighResolution), 0, Convert.FromBase64String(maintenanceCard.Data.HighResolution).Length));
                        // `Color.Primary` is used as a packed colour int for the card's
                        // background.
                        viewHolder.ppmCardInnerLinearLayout.SetBackgroundColor(new Color(maintenanceCard.Color.Primary));
                        viewHolder.ppmCardBackInnerLinearLayout.SetBackgroundColor(new Color(maintenanceCard.Color.Primary));
                    }
                    // Only the pass view shows the bottom toolbar.
                    _fragment._toolBarBottom.Visibility = ViewStates.Visible;

                    // In landscape the card root sizes to its content; in portrait it fills the
                    // list.
                    if (_fragment.Activity.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
                    {
                        viewHolder.ppmCardRootLinearLayout.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                    }
                    else
                    {
                        viewHolder.ppmCardRootLinearLayout.LayoutParameters.Height = ViewGroup.LayoutParams.MatchParent;
                    }
                }
                else if (holder.GetType() == typeof(Customer_PPMCard_RegistrationViewHolder))
                {
                    Customer_PPMCard_RegistrationViewHolder viewHolder = holder as Customer_PPMCard_RegistrationViewHolder;
                    viewHolder.dealershipNumberTextView.Text = agreement.Contract.DealerPhone.Length == 10 ? string.Format("({0})-{1}-{2}", agreement.Contract.DealerPhone.Substring(0, 3), agreement.Contract.DealerPhone.Substring(3, 3), agreement.Contract.DealerPhone.Substring(6, 4)) : agreement.Contract.DealerPhone;
                    viewHolder.makeTextView.Text = agreement.Contract.VehicleMake;
                    viewHolder.modelTextView.Text = agreement.Contract.VehicleModel;
                    viewHolder.yearTextView.Text = agreement.Contract.VehicleYear;
                    viewHolder.barcodeTextView.Text = agreement.Contract.SRPCardNumber;
                    viewHolder.scanCardNumberButton.Click += ScanCardNumberButton_Click;
                    viewHolder.enterCardNumberButton.Click += EnterCardNumberButton_Click;

                    SfBarcode barcode = new SfBarcode(_fragment.Activity)
                    {
                        Text = agreement.Contract.SRPCardNumber,
                        Symbology = BarcodeSymbolType.QRBarcode,
                        TextSize = 0
                    };
                    viewHolder.barcodeFrameLayout.AddView(barcode);

                    if (maintenanceCard != null)
                    {
                        viewHolder.stripImageView.SetImageBitmap(BitmapFactory.DecodeByteArray(Convert.FromBase64String(maintenanceCard.Data.HighResolution), 0, Convert.FromBase64String(maintenanceCard.Data.HighResolution).Length));
                        viewHolder.ppmCardInnerLinearLayout.SetBackgroundColor(new Color(maintenanceCard.Color.Primary));
                    }
                    // Blurring needs a measured view. If the card has no width yet, the blur is
                    // deferred to a global-layout listener. The null-background check makes the
                    // blur happen only once per layout.
                    if (viewHolder.ppmCardInnerLinearLayout.Width > 0)
                    {
                        if (viewHolder.ppmCardRegistrationRelativeLayout.Background == null)
                        {
                            Bitmap blurredInnerCardBitmap = BlurBuilder.Blur(viewHolder.ppmCardInnerLinearLayout);
                            //For API >= 16
                            viewHolder.ppmCardRegistrationRelativeLayout.Background = new BitmapDrawable(_fragment.Activity.Resources, blurredInnerCardBitmap);
                        }
                    }
                    else
                    {
                        viewHolder.ppmCardInnerLinearLayout.ViewTreeObserver.AddOnGlobalLayoutListener(new GlobalLayoutListener(_fragment, viewHolder.ppmCardInnerLinearLayout, viewHolder.ppmCardRegistrationRelativeLayout));
                    }
                    // The registration view removes the toolbar entirely.
                    _fragment._toolBarBottom.Visibility = ViewStates.Gone;

                    if (_fragment.Activity.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
                    {
                        viewHolder.ppmCardRootLinearLayout.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                    }
                    else
                    {
                        viewHolder.ppmCardRootLinearLayout.LayoutParameters.Height = ViewGroup.LayoutParams.MatchParent;
                    }
                }
                else if (holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    General_LoadingViewHolder viewHolder = holder as General_LoadingViewHolder;
                    // While loading, the toolbar space matches the view that will follow. It is
                    // kept but hidden when the pass view with a toolbar is expected, and removed
                    // for the registration view.
                    if (_fragment._isRegistered)
                    {
                        _fragment._toolBarBottom.Visibility = ViewStates.Invisible;
                    }
                    else
                    {
                        _fragment._toolBarBottom.Visibility = ViewStates.Gone;
                    }
                }
            }

            /// <summary>
            /// A single item that switches between the three screens.
            /// </summary>
            public override int ItemCount { get { return 1; } }

            /// <summary>
            /// Loading takes precedence. For example, `_isLoading` false and `_isRegistered` true
            /// gives `VIEW_PASS`, while `_isLoading` true gives `VIEW_LOADING` whatever the
            /// registration state.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                bool isLoading = _fragment._isLoading;
                bool isRegistered = _fragment._isRegistered;

                if (isLoading)
                {
                    return VIEW_LOADING;
                }
                else
                {
                    return isRegistered ? VIEW_PASS : VIEW_REGISTRATION;
                }
            }

            /// <summary>
            /// Positions follow `PPMCardBackAdapter`'s rows: 1 opens the support link string
            /// resource and 2 offers to call the dealer. Row 0, the card number, has no action.
            /// </summary>
            public void OnItemClick(object sender, int position)
            {
                switch (position)
                {
                    case 1:
                        Intent contactSupportIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(_fragment.Activity.Resources.GetString(Resource.String.link_contact_support)));
                        _fragment.Activity.StartActivity(contactSupportIntent);
                        break;
                    case 2:
                        // An empty dealer phone shows no dialog.
                        if (_fragment._agreement.Contract.DealerPhone.Length > 0)
                        {
                            new Android.Support.V7.App.AlertDialog.Builder(_fragment.Activity)
                                .SetTitle("Contact Dealership")
                                .SetMessage("Call?")
                                .SetNegativeButton("CANCEL", (d, e) => { })
                                .SetPositiveButton("CALL", (d, e) =>
                                {
                                    // With the permission already held, the call is placed
                                    // directly. On Android 6.0 or later without it, the permission
                                    // is requested, and `OnRequestPermissionsResult` places the
                                    // call once it is granted. On older versions the permission is
                                    // fixed at install, so no request is made.
                                    if (ContextCompat.CheckSelfPermission(_fragment.Activity, Manifest.Permission.CallPhone) == Android.Content.PM.Permission.Granted)
                                    {
                                        Intent callIntent = new Intent(Intent.ActionCall);
                                        callIntent.SetData(Android.Net.Uri.Parse("tel:" + _fragment._agreement.Contract.DealerPhone));
                                        _fragment.Activity.StartActivity(callIntent);
                                    }
                                    else
                                    {
                                        if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
                                        {
                                            // Requesting through the fragment routes the answer to
                                            // the fragment's `OnRequestPermissionsResult`.
                                            _fragment.RequestPermissions(new string[] { Manifest.Permission.CallPhone }, PERMISSION_CALL_PHONE_REQUEST_CODE);
                                        }
                                    }
                                })
                                .Show();
                        }
                        break;
                }
            }

            /// <summary>
            /// Opens the barcode capture activity with autofocus on and flash off. It is started
            /// through the fragment so the scanned value returns to the fragment's
            /// `OnActivityResult` under `VISION_BARCODE_CAPTURE_RESULT_TAG`.
            /// </summary>
            private void ScanCardNumberButton_Click(object sender, EventArgs e)
            {
                Intent intent = new Intent();
                intent.SetClass(_fragment.Activity, typeof(Vision_BarcodeCaptureActivity));

                intent.PutExtra(Vision_BarcodeCaptureActivity.AutoFocus, true);
                intent.PutExtra(Vision_BarcodeCaptureActivity.UseFlash, false);

                _fragment.StartActivityForResult(intent, VISION_BARCODE_CAPTURE_REQUEST_CODE);
            }

            /// <summary>
            /// Shows a two-field entry dialog. Registration starts only when both trimmed entries
            /// are equal, and REGISTER stays disabled until both are non-empty.
            /// </summary>
            private void EnterCardNumberButton_Click(object sender, EventArgs e)
            {
                View enterCardNumberView = LayoutInflater.From(_fragment.Activity).Inflate(Resource.Layout.Customer_PPMCard_RegistrationCardNumberDialog, null);
                TextInputEditText  cardNumberTextInputEditText = enterCardNumberView.FindViewById<TextInputEditText >(Resource.Id.cardNumberTextInputEditText);
                TextInputEditText  confirmCardNumberTextInputEditText = enterCardNumberView.FindViewById<TextInputEditText >(Resource.Id.confirmCardNumberTextInputEditText);
                // `Mutate` gives each field its own drawable state, so the tint does not spread to
                // other views sharing that background.
                cardNumberTextInputEditText.Background.Mutate().SetColorFilter(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.primary_color)), PorterDuff.Mode.SrcAtop);
                confirmCardNumberTextInputEditText.Background.Mutate().SetColorFilter(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.primary_color)), PorterDuff.Mode.SrcAtop);

                Android.Support.V7.App.AlertDialog.Builder enterCardNumberBuilder = new Android.Support.V7.App.AlertDialog.Builder(_fragment.Activity)
                  .SetTitle("Registration")
                  .SetMessage("Please enter the card number listed on your maintenance card.")
                  .SetView(enterCardNumberView)
                  .SetCancelable(false)
                  .SetPositiveButton("REGISTER", (EventHandler<DialogClickEventArgs>)null)
                  .SetNegativeButton("CANCEL", (s, e1) => { });
                Android.Support.V7.App.AlertDialog dialog = enterCardNumberBuilder.Create();
                // Opens the soft keyboard together with the dialog.
                dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
                dialog.Show();

                //Overriding positive click to prevent closing dialog
                Button cardNumberDialogPositiveButton = dialog.GetButton((int)DialogButtonType.Positive);
                // The buttons can be fetched only after `Show`, because before that the dialog has
                // not built them.
                Button cardNumberDialogNegativeButton = dialog.GetButton((int)DialogButtonType.Negative);
                // Starts disabled because both fields are empty; `CardNumberTextWatcher` enables
                // it.
                cardNumberDialogPositiveButton.Enabled = false;
                cardNumberDialogPositiveButton.Click += (s1, e1) =>
                {
                    // Inputs are trimmed before comparison, so " 123 " and "123" count as a match.
                    string cardNumber = cardNumberTextInputEditText.Text.Trim();
                    string confirmCardNumber = confirmCardNumberTextInputEditText.Text.Trim();
                    if (cardNumber != confirmCardNumber)
                    {
                        // On a mismatch the dialog stays open with an error title and icons on
                        // both fields.
                        dialog.SetTitle("Card Numbers Do Not Match");
                        dialog.SetMessage("Please make sure that you enter and confirm the correct card number.");
                        var icon = ContextCompat.GetDrawable(_fragment.Activity, Resource.Drawable.mtrl_ic_error);
                        icon.SetColorFilter(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.red_color)), PorterDuff.Mode.SrcAtop);
                        cardNumberTextInputEditText.SetError("Card Numbers Do Not Match", icon);
                        confirmCardNumberTextInputEditText.SetError("Card Numbers Do Not Match", icon);
                    }
                    else
                    {
                        // The entry dialog closes before `RegisterMaintenanceCard` shows its
                        // progress dialog.
                        dialog.Dismiss();
                        _fragment.RegisterMaintenanceCard(cardNumber);
                    }
                };
                cardNumberDialogNegativeButton.Click += (s1, e1) =>
                {
                    dialog.Dismiss();
                };

                // One watcher serves both fields, because either edit must re-check both.
                CardNumberTextWatcher cardNumberTextWatcher = new CardNumberTextWatcher(cardNumberDialogPositiveButton, cardNumberTextInputEditText, confirmCardNumberTextInputEditText);
                cardNumberTextInputEditText.AddTextChangedListener(cardNumberTextWatcher);
                confirmCardNumberTextInputEditText.AddTextChangedListener(cardNumberTextWatcher);
            }
        }

        /// <summary>
        /// Fills the card's back side with three fixed rows: card number, contact support and
        /// dealer phone. Each row's position doubles as its view type, and clicks are forwarded
        /// through `ItemClick` to `PPMCardRegistrationAdapter.OnItemClick`.
        /// </summary>
        public class PPMCardBackAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
        {
            private const int VIEW_CARD_NUMBER = 0;
            private const int VIEW_CONTACT_SUPPORT = 1;
            private const int VIEW_DEALERSHIP_NUMBER = 2;

            public EventHandler<int> ItemClick;

            private Customer_PPMCard_RegistrationFragment _fragment;

            public PPMCardBackAdapter(Customer_PPMCard_RegistrationFragment fragment)
            {
                _fragment = fragment;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Customer_PPMCard_BackDetailViewHolder, parent, false);
                // Every row uses the same clickable holder, which reports its position through
                // `OnClick`.
                return new General_DetailClickableViewHolder(view, OnClick);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                General_DetailClickableViewHolder viewHolder = holder as General_DetailClickableViewHolder;
                Agreement agreement = _fragment._agreement;
                switch (position)
                {
                    case VIEW_CARD_NUMBER://Card Number
                        viewHolder.titleTextView.Text = "Card Number";
                        viewHolder.detailTextView.Text = agreement.Contract.SRPCardNumber;
                        break;
                    case VIEW_CONTACT_SUPPORT://Contact Support
                        viewHolder.titleTextView.Text = "Contact Support";
                        viewHolder.detailTextView.Text = "https://www.melbetra.com/contact-us/";
                        // Only the support and dealer rows are recoloured white.
                        viewHolder.detailTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.white_color));
                        break;
                    case VIEW_DEALERSHIP_NUMBER://Dealership Number
                        viewHolder.titleTextView.Text = "Dealership Number";
                        viewHolder.detailTextView.Text = agreement.Contract.DealerPhone.Length == 10 ? string.Format("({0})-{1}-{2}", agreement.Contract.DealerPhone.Substring(0, 3), agreement.Contract.DealerPhone.Substring(3, 3), agreement.Contract.DealerPhone.Substring(6, 4)) : agreement.Contract.DealerPhone;
                        viewHolder.detailTextView.SetTextColor(ContextCompat.GetColorStateList(_fragment.Activity, Resource.Color.white_color));
                        break;
                }
            }

            public override int ItemCount { get { return 3; } }

            public override int GetItemViewType(int position)
            {
                // Position and view type coincide because each of the three rows has a distinct
                // role.
                return position; //VIEW_CARD_NUMBER || VIEW_CONTACT_SUPPORT || VIEW_DEALERSHIP_NUMBER
            }

            private void OnClick(int position)
            {
                // A click with no subscriber is ignored.
                if (ItemClick != null)
                {
                    ItemClick(this, position);
                }
            }
        }

        /// <summary>
        /// Only `OnTextChanged` does work: each keystroke in either field re-checks both fields.
        /// </summary>
        public class CardNumberTextWatcher : Java.Lang.Object, ITextWatcher
        {
            private Button _dialogPositiveButton;
            private TextInputEditText _cardNumberTextInputEditText;
            private TextInputEditText _confirmCardNumberTextInputEditText;

            public CardNumberTextWatcher(Button dialogPositiveButton, TextInputEditText cardNumberTextInputEditText, TextInputEditText confirmCardNumberTextInputEditText)
            {
                _dialogPositiveButton = dialogPositiveButton;
                _cardNumberTextInputEditText = cardNumberTextInputEditText;
                _confirmCardNumberTextInputEditText = confirmCardNumberTextInputEditText;
            }

            public void AfterTextChanged(IEditable s)
            {

            }

            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
            {

            }

            /// <summary>
            /// The button is enabled only when both fields have non-whitespace text; for example,
            /// "12" with "  " leaves it disabled.
            /// </summary>
            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {
                bool enabled = true;
                if (_cardNumberTextInputEditText.Text.Trim() == string.Empty)
                {
                    enabled = false;
                }
                if (_confirmCardNumberTextInputEditText.Text.Trim() == string.Empty)
                {
                    enabled = false;
                }
                _dialogPositiveButton.Enabled = enabled;
            }
        }

        /// <summary>
        /// Handles the deferred blur for the registration view once the card has been laid out.
        /// </summary>
        public class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            View _content;
            Fragment _fragment;
            View _layout;
            public GlobalLayoutListener(Fragment fragment, View content, View layout)
            {
                _content = content;
                _fragment = fragment;
                _layout = layout;
            }

            /// <summary>
            /// This runs on every global layout pass while the listener stays registered. The
            /// null-background check limits the blur to the first pass that sees no background.
            /// </summary>
            public void OnGlobalLayout()
            {
                if (_layout.Background == null)
                {
                    Bitmap blurredInnerCardBitmap = BlurBuilder.Blur(_content);
                    _layout.Background = new BitmapDrawable(_fragment.Activity.Resources, blurredInnerCardBitmap);
                }
            }
        }
    }
}
