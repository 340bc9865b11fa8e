/*
 * Shows the attachments of one agreement in a grid, lets the user open or inspect each one, and
 * lets them add new files. The fragment reads the agreement from its activity's intent as XML and
 * then loads the attachment list asynchronously. The nested adapter draws each item, fetches its
 * thumbnail on demand and caches the decoded bitmap in a table keyed by row position. Adding a
 * file runs from a chooser dialog to the camera or document picker, then OnActivityResult, a
 * description dialog, a background Base64 conversion and the upload, after which the list is
 * reloaded. Async continuations are scheduled on the UI synchronization context, so they touch
 * views and shared fields directly.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.Design.Widget;
using Android.Provider;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Webkit;
using Android.Net;
using Android.Database;
using Android.Util;
using Android.Content.PM;
using Java.IO;
using Java.Util;
using MELBETRA.PortableLibrary;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace MELBETRA.DROID
{
    /// <summary>
    /// The lifecycle drives setup: OnCreate resets state and OnViewCreated wires the views and
    /// starts the first load. Camera, picker and permission results come back to this fragment
    /// because it starts those requests itself.
    /// </summary>
    public class ClaimsDesktop_AttachmentsFragment : Fragment
    {
        /// <summary>
        /// Built from the "AGREEMENT_XML" intent extra in SetAgreement, or left as an empty
        /// Agreement if that fails. It is passed to every list, thumbnail, download and upload
        /// request.
        /// </summary>
        private Agreement _agreement;
        /// <summary>
        /// The same instance is shared with SpanLookUp, so LoadAttachmentList replaces its Items
        /// rather than the field itself, which keeps the span lookup reading the current list.
        /// </summary>
        private AttachmentList _attachmentList;
        private Android.Support.V7.Widget.Toolbar _toolBarBottom;
        private RecyclerView _recyclerView;
        private RecyclerView.LayoutManager _layoutManager;
        private AttachmentsListAdapter _adapter;
        private SwipeRefreshLayout _swipeRefreshLayout;
        /// <summary>
        /// Created anew by each Show...ProgressDialog call, so this always refers to the most
        /// recent dialog, either the spinner or the horizontal upload bar.
        /// </summary>
        private ProgressDialog _progressDialog;
        /// <summary>
        /// Holds the picked or captured file's intent while the description dialog is open. It is
        /// cleared when that dialog is cancelled and after an upload finishes.
        /// </summary>
        private Intent _tempAttachmentData;
        /// <summary>
        /// Java hashtable from adapter position to decoded thumbnail Bitmap. A row reads from it
        /// only once its Attachment.Data has been filled by a thumbnail download.
        /// </summary>
        private Hashtable _thumbnails;
        /// <summary>
        /// Replaced on every download; dismissing the spinner dialog cancels it through the
        /// dialog's DismissEvent.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// MediaStore row created for a photo capture. OnActivityResult uses it once when the
        /// camera returns no data Uri and then sets it back to null.
        /// </summary>
        private Android.Net.Uri _tempFileUri;

        /// <summary>
        /// Text shown in the bottom toolbar, either "Updating..." while loading or the time of the
        /// last successful load.
        /// </summary>
        private string _refreshedTimestamp;
        /// <summary>
        /// While true, an empty list shows the loading row instead of the empty row, and
        /// pull-to-refresh is ignored.
        /// </summary>
        private bool _isReloadingData;

        /// <summary>
        /// Each code serves both as the runtime permission request code and as the
        /// StartActivityForResult code for the matching camera intent.
        /// </summary>
        private const int PERMISSION_CAMERA_IMAGE_REQUEST_CODE = 1;
        private const int PERMISSION_CAMERA_VIDEO_REQUEST_CODE = 2;
        private const string ATTACHMENTS_FOLDER_NAME = "attachments";

        /// <summary>
        /// Binds the shared attachment list into grid cells. It reads the fragment's fields on
        /// every call instead of copying them, so a reload only needs a NotifyDataSetChanged.
        /// </summary>
        public class AttachmentsListAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// View type ids returned by GetItemViewType and switched on in OnCreateViewHolder. Any
            /// value other than VIEW_ITEM and VIEW_NO_RESULTS gets the loading view.
            /// </summary>
            private const int VIEW_LOADING = 0;
            private const int VIEW_ITEM = 1;
            private const int VIEW_NO_RESULTS = 2;

            private ClaimsDesktop_AttachmentsFragment _fragment;

            /// <summary>
            /// Raised with the adapter position by the item view holder's download callback; the
            /// fragment subscribes in SetRecyclerView.
            /// </summary>
            public event EventHandler<int> DownloadItemClick;

            public event EventHandler<int> ViewDetailsItemClick;

            private Task DownloadTask { get; set; }

            public AttachmentsListAdapter(ClaimsDesktop_AttachmentsFragment fragment)
            {
                this._fragment = fragment;

                // Marks any task exception that no code observed as observed, so continuations
                // that never read a faulted task's exception do not escalate it.
                TaskScheduler.UnobservedTaskException += (sender, e) =>
                {
                    e.SetObserved();
                };
            }

            /// <summary>
            /// Inflates an item cell, or a single full-size row for the loading or empty state. The
            /// click callbacks are passed to the item view holder so that it can report its
            /// position.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder;

                if (viewType == VIEW_ITEM) 
                {
                    var attachmentsView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.AgreementDocuments_Attachments_ListItem, parent, false);
                    viewHolder = new General_AgreementAttachmentViewHolder(attachmentsView, OnDownloadClick, OnViewDetailsClick);
                }
                else if (viewType == VIEW_NO_RESULTS) 
                {
                    var emptyView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_NoResults, parent, false);

                    // The loading and empty rows take the RecyclerView's current size so that the
                    // single placeholder row fills the visible area.
                    emptyView.LayoutParameters.Height = parent.Height;
                    emptyView.LayoutParameters.Width = parent.Width;

                    viewHolder = new General_NoResultsViewHolder(emptyView);
                }
                else
                {
                    var loadingView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_LoadingData, parent, false);

                    loadingView.LayoutParameters.Height = parent.Height;
                    loadingView.LayoutParameters.Width = parent.Width;
                    loadingView.SetBackgroundColor(new Color(ContextCompat.GetColor(_fragment.Activity, Resource.Color.white)));

                    viewHolder = new General_LoadingViewHolder(loadingView);
                }

                return viewHolder;
            }

            /// <summary>
            /// Works out the holder's kind from its exact runtime type. For items it shows the
            /// description and either the cached thumbnail or a placeholder while a thumbnail
            /// download is started.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var attachmentList = this._fragment._attachmentList;
                var recyclerView = this._fragment._recyclerView;
                var thumbnails = this._fragment._thumbnails;
                var agreement = this._fragment._agreement;

                // The comparison is an exact type match, so a subclass of a view holder would fall
                // through every branch and stay unbound.
                if (holder.GetType() == typeof(General_AgreementAttachmentViewHolder)) 
                {
                    var agreementAttachmentViewHolder = holder as General_AgreementAttachmentViewHolder;

                    string timestamp = string.Empty;
                    string name = string.Empty;
                    string fileExtension = string.Empty;

                    if (attachmentList.Items[position].AddDate != DateTime.MinValue) 
                    {
                        timestamp = attachmentList.Items[position].AddDate.ToString();
                    }

                    if (attachmentList.Items[position].AddedBy != string.Empty) 
                    {
                        name = attachmentList.Items[position].AddedBy;
                    }

                    fileExtension = System.IO.Path.GetExtension(attachmentList.Items[position].FileName);

                    agreementAttachmentViewHolder.nameTextView.Text = attachmentList.Items[position].Description.ToString();

                    // Check If The Attachment Already Has The Thumbnail In Memory
                    if (attachmentList.Items[position].Data == string.Empty) 
                    {
                        // If The Thumbnail Has Not Yet Been Downloaded, Show Default Style
                        agreementAttachmentViewHolder.thumbnailImageView.SetImageResource(Resource.Drawable.cr_attachments);

                        // Download The Thumbnail Of The Attachment
                        DownloadAttachmentThumbnail(attachmentList.Items[position], position, recyclerView, thumbnails, agreement);
                    } 
                    else 
                    {
                        // If The Thumbnail Has Been Downloaded Into Memory, Show It From The Hashtable
                        agreementAttachmentViewHolder.thumbnailImageView.SetImageBitmap((Bitmap) thumbnails.Get(position));
                    }
                }
                else if (holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    var loadingViewHolder = holder as General_LoadingViewHolder;

                    loadingViewHolder.progressBar.Indeterminate = true;
                }
                else if (holder.GetType() == typeof(General_NoResultsViewHolder))
                {
                    var noResultsViewHolder = holder as General_NoResultsViewHolder;
                    noResultsViewHolder.noResultsTextView.Text = "No Attachments To Display";
                }
            }

            /// <summary>
            /// A non-empty list gives one row per attachment. An empty list gives exactly one row,
            /// and GetItemViewType decides whether that row is the loading view or the empty view.
            /// </summary>
            public override int ItemCount 
            {
                get {
                    var attachmentList = this._fragment._attachmentList;
                    var isReloadingData = this._fragment._isReloadingData;

                    if (attachmentList.Items.Count > 0) 
                    {
                        return attachmentList.Items.Count;
                    }
                    else if (isReloadingData) 
                    {
                        return 1;
                    } 
                    else 
                    {
                        return 1;
                    }
                }
            }

            /// <summary>
            /// The position is ignored: the view type depends only on whether the list has items
            /// and on the reload flag. With 5 items every position is VIEW_ITEM; with 0 items and a
            /// reload running, position 0 is VIEW_LOADING.
            /// </summary>
            public override int GetItemViewType(int position) 
            {
                var attachmentList = this._fragment._attachmentList;
                var isReloadingData = this._fragment._isReloadingData;

                if (attachmentList.Items.Count > 0)
                {
                    return VIEW_ITEM;
                }
                else if (isReloadingData)
                {
                    return VIEW_LOADING;
                }
                else
                {
                    return VIEW_NO_RESULTS;
                }
            }

            /// <summary>
            /// Forwards a cell's download tap to any subscribers, passing the adapter position
            /// unchanged.
            /// </summary>
            private void OnDownloadClick (int position) 
            {
                if (DownloadItemClick != null)
                {
                    DownloadItemClick (this, position);
                }
            }

            private void OnViewDetailsClick (int position) 
            {
                if (ViewDetailsItemClick != null)
                {
                    ViewDetailsItemClick (this, position);
                }
            }

            /// <summary>
            /// Starts a thumbnail request whose continuation runs on the synchronization context
            /// captured here, the UI thread when called from OnBindViewHolder. A non-empty Base64
            /// result is stored on the attachment, decoded to roughly 375 pixels and cached under
            /// the position. Then that row is rebound, and it now takes the cached-bitmap branch.
            /// </summary>
            public void DownloadAttachmentThumbnail(Attachment attachment, int position, RecyclerView recyclerView, Hashtable thumbnails, Agreement agreement)
            {
                eBusinessManager.DownloadAttachmentThumbnail(agreement, attachment)
                    .ContinueWith((arg) => 
                        {
                            string thumbnailOutput = arg.Result;

                            // Save The Download In Memory For Quicker Loading Times
                            if (thumbnailOutput != string.Empty)
                            {
                                // A non-empty Data is the marker OnBindViewHolder checks, so this
                                // must be set before NotifyItemChanged rebinds the row.
                                attachment.Data = thumbnailOutput;

                                // Put The Thumbnail In The Hashtable
                                thumbnails.Put(position, DecodeSampledBitmapFromResource(Convert.FromBase64String(thumbnailOutput), 375, 375));
                                recyclerView.GetAdapter().NotifyItemChanged(position);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            /// <summary>
            /// Decodes in two passes: the first reads only the dimensions into options, and the
            /// second decodes the pixels scaled down by the computed sample size, so a large image
            /// is never fully decoded.
            /// </summary>
            public Bitmap DecodeSampledBitmapFromResource(byte[] data, int reqWidth, int reqHeight)
            {

                // First decode with inJustDecodeBounds=true to check dimensions
                BitmapFactory.Options options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;
                BitmapFactory.DecodeByteArray(data, 0, data.Length, options);

                // Calculate inSampleSize
                options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

                // Decode bitmap with inSampleSize set
                options.InJustDecodeBounds = false;
                return BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
            }

            /// <summary>
            /// Doubles the sample size while halving the image would still leave both sides above
            /// the requested size. For a 1600x1200 image and a 375x375 request, the halves are 800
            /// and 600: at 1 both exceed 375, so the size becomes 2; at 2 the height gives 300, not
            /// above 375, so 2 is returned and the bitmap decodes at 800x600.
            /// </summary>
            public int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
            {
                // Raw height and width of image
                int height = options.OutHeight;
                int width = options.OutWidth;
                int inSampleSize = 1;

                // Images already within the requested size in both dimensions keep a sample size
                // of 1 and decode at full resolution.
                if (height > reqHeight || width > reqWidth)
                {
                    int halfHeight = height / 2;
                    int halfWidth = width / 2;

                    // Calculate the largest inSampleSize value that is a power of 2 and keeps have height and width larger than requested height and width
                    while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
                    {
                        inSampleSize *= 2;
                    }
                }

                return inSampleSize;
            }
        }

        /// <summary>
        /// Gives each attachment one grid column. When the list is empty, the single placeholder
        /// row takes all columns so that it spans the full width.
        /// </summary>
        public class SpanLookUp : GridLayoutManager.SpanSizeLookup
        {
            private AttachmentList _attachmentList;
            private int _spanCount;

            /// <summary>
            /// spanCount must match the GridLayoutManager's column count, which SetRecyclerView
            /// passes as 2 in portrait or 3 otherwise.
            /// </summary>
            public SpanLookUp(AttachmentList attachmentList, int spanCount) {
                this._attachmentList = attachmentList;
                this._spanCount = spanCount;
            }

            public override int GetSpanSize(int position) 
            {
                // Draw attachment info (file name, date created, created by)
                if (this._attachmentList.Items.Count > 0)
                {
                    return 1;
                }
                else 
                {
                    return _spanCount;
                }
            }
        }

        /// <summary>
        /// Resets state before any view exists, so the first layout pass already sees an empty list
        /// with the reload flag set and shows the loading row.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set Defaults
            SetDefaults();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Use this to return your custom view for this Fragment
            return inflater.Inflate(Resource.Layout.AgreementDocuments_Attachments_EmptyMaster, container, false);
        }

        /// <summary>
        /// The order matters: the toolbar and the refresh layout must exist before RefreshData,
        /// whose continuation writes to both, and the agreement must be parsed before the first
        /// request uses it.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Set Different UI Components
            SetToolBarBottom(view);
            SetAddAttachmentFAB(view);

            // Get The Agreement To Use
            SetAgreement();

            // Setup The RecyclerView
            SetRecyclerView(view);

            // Setup The SwipeRefreshLayout
            SetSwipeRefreshLayout(view);

            // Refresh The View With The Data
            RefreshData();
        }

        /// <summary>
        /// Handles every request code the same way once the result is Ok. A picked document arrives
        /// as data.Data. A camera capture written to _tempFileUri may return an intent with no Uri
        /// or no intent at all, so that Uri is put into an intent in its place before the
        /// description dialog opens.
        /// </summary>
        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                if (data != null)
                {
                    if (data.Data != null)
                    {
                        _tempAttachmentData = data;
                        ShowAttachmentDescriptionDialog(data);
                    }
                    else 
                    {
                        if (_tempFileUri != null)
                        {
                            // The stored capture Uri is used once and then cleared, so a later
                            // result without data cannot reuse an old capture.
                            data.SetData(_tempFileUri);
                            _tempFileUri = null;
                            _tempAttachmentData = data;
                            ShowAttachmentDescriptionDialog(data);
                        }
                    }
                }
                else 
                {
                    if (_tempFileUri != null)
                    {
                        data = new Intent();
                        data.SetData(_tempFileUri);
                        _tempFileUri = null;
                        _tempAttachmentData = data;
                        ShowAttachmentDescriptionDialog(data);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the camera only if no requested permission came back Denied; a single denial
        /// returns at once and nothing is started.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            switch (requestCode)
            {
                case PERMISSION_CAMERA_IMAGE_REQUEST_CODE:
                    {
                        foreach (Permission grantResult in grantResults)
                        {
                            if (grantResult == Permission.Denied)
                            {
                                return;
                            }
                        }

                        StartCameraImageIntent();
                    }
                    break;
                case PERMISSION_CAMERA_VIDEO_REQUEST_CODE:
                    {
                        foreach (Permission grantResult in grantResults)
                        {
                            if (grantResult == Permission.Denied)
                            {
                                return;
                            }
                        }

                        StartCameraVideoIntent();
                    }
                    break;
            }
        }

        /// <summary>
        /// The progress dialog is created only when an operation starts, so it can still be null if
        /// none ran.
        /// </summary>
        public override void OnDestroy()
        {
            // Dismiss The Progress Dialog
            if (_progressDialog != null)
            {
                _progressDialog.Dismiss();
            }

            base.OnDestroy();
        }

        private void SetDefaults()
        {
            _attachmentList = new AttachmentList();
            _thumbnails = new Hashtable();
            // This text is written into the toolbar by SetToolBarBottom before the first load
            // completes.
            _refreshedTimestamp = "Updating...";
            _isReloadingData = true;
            _tempAttachmentData = null;
        }

        private void SetToolBarBottom(View view)
        {
            _toolBarBottom = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.cr_attachments_toolbar);

            _toolBarBottom.FindViewById<TextView>(Resource.Id.attachments_refresh_timestamp).Text = _refreshedTimestamp;
        }

        /// <summary>
        /// The XML is read from the hosting activity's intent. Any deserialization failure,
        /// including a missing extra that makes the StringReader throw, falls back to a new empty
        /// Agreement instead of crashing the screen.
        /// </summary>
        private void SetAgreement()
        {
            // Get The Agreement XML
            string agreementString = Activity.Intent.GetStringExtra("AGREEMENT_XML");
            XmlSerializer agreementSerializer = new XmlSerializer(typeof(Agreement));

            try
            {
                _agreement = (Agreement)agreementSerializer.Deserialize(new System.IO.StringReader(agreementString));
            }
            catch (Exception e)
            {
                _agreement = new Agreement();
            }
        }

        /// <summary>
        /// Landscape, or any orientation IsPortraitMode does not recognise as portrait, gives 3
        /// columns; portrait gives 2. The span lookup gets the same count so that placeholder rows
        /// span the whole width.
        /// </summary>
        private void SetRecyclerView(View view)
        {
            int spanCount = IsPortraitMode() ? 2 : 3;

            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.cr_attachments_recyclerview);
            _layoutManager = new GridLayoutManager(Activity, spanCount, GridLayoutManager.Vertical, false);
            ((GridLayoutManager)_layoutManager).SetSpanSizeLookup(new SpanLookUp(_attachmentList, spanCount));

            _adapter = new AttachmentsListAdapter(this);
            _adapter.DownloadItemClick += OnDownloadClick;
            _adapter.ViewDetailsItemClick += OnViewDetailsClick;

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
        }

        /// <summary>
        /// Users without upload access see no button and no click handler is attached. Invisible
        /// still reserves the button's space in the layout.
        /// </summary>
        private void SetAddAttachmentFAB(View view) 
        {
            FloatingActionButton addAttachmentFAB = (FloatingActionButton) view.FindViewById(Resource.Id.cr_attachments_fab);

            if (!User.Instance.AttachmentUploadAccess) 
            {
                addAttachmentFAB.Visibility = ViewStates.Invisible;
            } 
            else 
            {
                addAttachmentFAB.Click += AddAttachmentFAB_Click;
            }
        }

        private void SetSwipeRefreshLayout(View view)
        {
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.agreementdocuments_attachments_swiperefreshlayout);
            _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.secondaryColor);
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
        }

        /// <summary>
        /// Loads the attachment history. On success LoadAttachmentList fills the list; on failure
        /// or cancellation the flags and spinner are reset here, and only a real exception is
        /// reported.
        /// </summary>
        private void RefreshData()
        {
            // Setting this flag also blocks pull-to-refresh in SwipeRefreshLayout_Refresh until
            // LoadAttachmentList, or a failed request, clears it.
            _isReloadingData = true;

            eBusinessManager.GetAttachmentHistory(_agreement)
                .ContinueWith((arg) => 
                    {
                        // Result is read only when the task neither faulted nor was cancelled,
                        // because reading Result on such a task would throw.
                        if (arg.Exception == null && !arg.IsCanceled)
                        {
                            LoadAttachmentList(arg.Result);
                        }
                        else
                        {
                            _isReloadingData = false;
                            _swipeRefreshLayout.Refreshing = false;
                            if (arg.Exception != null)
                            {
                                // The inner exception is passed on because the task wraps the
                                // request's failure in an AggregateException.
                                ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                            }
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Empties the old list and then replaces Items on the same AttachmentList object, so the
        /// adapter and SpanLookUp, which both hold this object, see the new items.
        /// </summary>
        private void LoadAttachmentList(AttachmentList attachmentList)
        {
            this._attachmentList.Items.Clear();
            this._attachmentList.Items = attachmentList.Items;
            _isReloadingData = false;

            // Define The Updating Date
            _swipeRefreshLayout.Refreshing = false;
            // For example, a load finishing at 2:05:09 PM on March 4 shows "Updated" and then "Mar
            // 04, yyyy - 2:05:09 PM" on a second line, where yyyy is the current year.
            _refreshedTimestamp = string.Format("Updated\n{0}", DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt"));

            // Change The UI Of The Timestamp
            _toolBarBottom.FindViewById<TextView>(Resource.Id.attachments_refresh_timestamp).Text = _refreshedTimestamp;

            // The row count may change with the new list, so every row is bound again.
            _adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Writes a downloaded attachment's Base64 content to a file and offers an app chooser to
        /// view it. A null attachment or empty content shows an error dialog instead. The spinner
        /// is hidden on every path.
        /// </summary>
        private void LoadAttachment(Attachment attachment)
        {
            if (attachment != null && attachment.Data.Length > 0) 
            {
                FileProviderManager.SaveFile(Activity, attachment.FileName,
                    Convert.FromBase64String(attachment.Data))
                .ContinueWith (arg => 
                    {
                        _progressDialog.Hide();

                        if (arg.Exception == null)
                        {
                            Android.Net.Uri data = arg.Result;
                            Intent intent = new Intent();

                            intent.SetAction(Android.Content.Intent.ActionView);
                            // The receiving app gets read access to the file Uri through this
                            // flag; the MIME type comes from the content resolver so the chooser
                            // lists suitable viewers.
                            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                            intent.SetDataAndType(data, Activity.ContentResolver.GetType(data));
                            intent.PutExtra(Android.Content.Intent.ExtraStream, data);

                            StartActivity(Intent.CreateChooser(intent, "Open With"));
                        }
                        else
                        {
                            ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            } 
            else 
            {
                _progressDialog.Hide();

                Android.Support.V7.App.AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                builder.SetTitle("Error");
                builder.SetMessage("The attachment could not be downloaded successfully. If you continue to receive this message, it's possible that the attachment is corrupted.");
                builder.Show();
            }
        }

        /// <summary>
        /// FeatureCameraAny is true for a front, back or external camera.
        /// </summary>
        private bool CheckCameraHardware(Context context) 
        {
            if (context.PackageManager.HasSystemFeature(PackageManager.FeatureCameraAny)) 
            {
                // this device has a camera
                return true;
            } 
            else 
            {
                // no camera on this device
                return false;
            }
        }

        /// <summary>
        /// Only Portrait returns true; Landscape and any other or undefined orientation return
        /// false.
        /// </summary>
        private bool IsPortraitMode()
        {
            var orientation = Resources.Configuration.Orientation;
            if (orientation == Android.Content.Res.Orientation.Landscape) 
            {
                return false;
            } 
            else if (orientation == Android.Content.Res.Orientation.Portrait) 
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks for a required description. It then reads the chosen Uri into memory on a
        /// background task, encodes it as Base64, derives a file extension and hands all three to
        /// UploadAttachment on the UI thread.
        /// </summary>
        private void ShowAttachmentDescriptionDialog(Intent data)
        {
            string attachmentData = string.Empty;
            string attachmentDescription = string.Empty;
            string attachmentExtension = string.Empty;

            // Show The Dialog To Enter Attachment Description
            View dialogView = Activity.LayoutInflater.Inflate(Resource.Layout.AgreementDocuments_Attachments_DescriptionDialog, null);
            EditText descriptionEditText = dialogView.FindViewById<EditText>(Resource.Id.agreementdocuments_attachments_description_edittext);
            descriptionEditText.Background.Mutate().SetColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.secondaryColor)), Android.Graphics.PorterDuff.Mode.SrcAtop);

            // The positive button has a null handler here and gets its Click handler after Show,
            // so an empty description keeps the dialog open instead of dismissing it.
            var builder = new AlertDialog.Builder(Activity).SetTitle("Attachment Description").
                SetMessage("Please enter a description for this attachment").SetView(dialogView).SetCancelable(false).
                SetPositiveButton("CONFIRM", (EventHandler<DialogClickEventArgs>)null).SetNegativeButton("CANCEL", (sender, e) => { });

            AlertDialog dialog = builder.Create();
            dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            dialog.Show();

            // GetButton returns the buttons only after the dialog has been shown, which is why
            // these lookups follow Show.
            var positiveButton = dialog.GetButton((int)DialogButtonType.Positive);
            var negativeButton = dialog.GetButton((int)DialogButtonType.Negative);

            positiveButton.Click += delegate
            {
                if (descriptionEditText.Text.Trim() != string.Empty) 
                {
                    attachmentDescription = descriptionEditText.Text.Trim();
                    dialog.Dismiss();

                    // Show A Progress Dialog To Let The User Know We Are Working On Converting The Attachment
                    ShowIndeterminateSpinningProgressDialog("Compressing Attachment");

                    // Convert The Attachment To Base64 String Format Before Uploading
                    Task.Factory.StartNew(
                        () =>
                        {
                            // Copies the stream in 1024-byte chunks into memory; a 3000-byte file
                            // takes three reads and becomes a 4000-character Base64 string.
                            using (var stream = Activity.ContentResolver.OpenInputStream(data.Data))
                            {
                                using (var output = new MemoryStream())
                                {
                                    byte[] buffer = new byte[1024];
                                    int nRead;

                                    while ((nRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        output.Write(buffer, 0, nRead);
                                    }

                                    attachmentData = System.Convert.ToBase64String(output.ToArray());

                                    // content Uris get the extension from the resolver's MIME
                                    // type, for example image/jpeg gives jpg. Other Uris take it
                                    // from the file path's suffix.
                                    if (data.Data.Scheme == "content")
                                    {
                                        MimeTypeMap mime = MimeTypeMap.Singleton;
                                        attachmentExtension = mime.GetExtensionFromMimeType(Activity.ContentResolver.GetType(data.Data));
                                    }
                                    else 
                                    {
                                        attachmentExtension = MimeTypeMap.GetFileExtensionFromUrl(Android.Net.Uri.FromFile(new Java.IO.File(data.Data.Path)).ToString());
                                    }
                                }
                            }
                        })
                        .ContinueWith (t => {
                            // The captured locals were assigned on the background thread and are
                            // read only here, after that task has completed.
                            _progressDialog.Hide();

                            // A file that could not be read is not uploaded; the error is shown instead.
                            if (t.Exception == null)
                            {
                                ShowUpdatingProgressDialog("Uploading...");

                                // Upload The Converted File To The Host
                                UploadAttachment(attachmentData, attachmentDescription, attachmentExtension);
                            }
                            else
                            {
                                ExceptionHandler.HandleException(Activity, t.Exception.InnerException);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else 
                {
                    Drawable errorDrawable = ContextCompat.GetDrawable(Activity, Resource.Drawable.error);
                    errorDrawable.SetColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.tertiaryColor)), Android.Graphics.PorterDuff.Mode.SrcAtop);

                    descriptionEditText.SetError("Invalid Description", errorDrawable);
                }
            };

            // Cancelling drops the pending intent, so no upload starts.
            negativeButton.Click += (sender, e) => 
            {
                _tempAttachmentData = null;
                dialog.Dismiss();
            };
        }

        /// <summary>
        /// The upload reports byte progress through ReportUploadProgress to the horizontal dialog.
        /// Whatever the outcome, the pending intent is cleared, a result dialog is shown and the
        /// list is reloaded.
        /// </summary>
        private void UploadAttachment(string attachmentData, string attachmentDescription, string attachmentExtension)
        {
            eBusinessManager.UploadAttachment(attachmentData, attachmentDescription, attachmentExtension, _agreement, ReportUploadProgress)
                .ContinueWith((arg) => 
                    {
                        _tempAttachmentData = null;
                        _progressDialog.Hide();

                        string title = string.Empty;
                        string message = string.Empty;

                        // A positive result counts as success. Zero, a negative value or an upload
                        // that did not complete counts as failure.
                        if (arg.Status == TaskStatus.RanToCompletion && arg.Result > 0) 
                        {
                            // Success
                            title = "Upload Success";
                            message = Resources.GetString(Resource.String.global_upload_success_message);
                        } 
                        else 
                        {
                            // Error
                            title = "Upload Failed";
                            message = Resources.GetString(Resource.String.global_upload_failed_message);
                        }

                        AlertDialog dialog = new AlertDialog.Builder(Activity).SetTitle(title).SetMessage(message).
                                SetPositiveButton ("OK", (EventHandler<DialogClickEventArgs>)null).Create();
                        dialog.Show();

                        RefreshData();
                    }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The Cancel button's handler is empty; choosing it dismisses the dialog, and the dismiss
        /// handler then cancels the current download token. The null check covers a dialog shown
        /// before any download has created a token.
        /// </summary>
        private void ShowIndeterminateSpinningProgressDialog(string message)
        {
            _progressDialog = new ProgressDialog(Activity);
            _progressDialog.SetMessage(message);
            _progressDialog.SetCancelable(false);
            _progressDialog.SetCanceledOnTouchOutside(false);
            _progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            _progressDialog.Indeterminate = true;
            _progressDialog.SetButton("CANCEL", (s1, e1) => { });
            _progressDialog.DismissEvent += (s2, e2) => 
            {
                _cancellationTokenSource?.Cancel();
            };
            _progressDialog.Show();
        }

        /// <summary>
        /// A horizontal dialog whose progress ReportUploadProgress sets as a percentage, which fits
        /// the dialog's default maximum of 100.
        /// </summary>
        private void ShowUpdatingProgressDialog(string message) 
        {
            _progressDialog = new ProgressDialog(Activity);
            _progressDialog.SetMessage(message);
            _progressDialog.SetCancelable(false);
            _progressDialog.SetCanceledOnTouchOutside(false);
            _progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            _progressDialog.Show();
        }

        /// <summary>
        /// Inserts an empty MediaStore image entry and passes its Uri as the capture output, so the
        /// photo is written there. OnActivityResult then falls back to _tempFileUri when the camera
        /// returns no data Uri.
        /// </summary>
        private void StartCameraImageIntent()
        {
            // Start Camera Intent
            Intent cameraIntent = new Intent(MediaStore.ActionImageCapture);

            ContentValues values = new ContentValues();
            values.Put(MediaStore.Images.Media.InterfaceConsts.Title, "New Picture");
            values.Put(MediaStore.Images.Media.InterfaceConsts.Description, "From Your Camera");
            _tempFileUri = Activity.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);
            cameraIntent.PutExtra (MediaStore.ExtraOutput, _tempFileUri);

            StartActivityForResult(cameraIntent, PERMISSION_CAMERA_IMAGE_REQUEST_CODE);
        }

        /// <summary>
        /// No output Uri is supplied here, so OnActivityResult depends on the camera app returning
        /// the video's Uri in data.Data.
        /// </summary>
        private void StartCameraVideoIntent()
        {
            // Start Camera Intent
            Intent cameraIntent = new Intent(MediaStore.ActionVideoCapture);

            StartActivityForResult(cameraIntent, PERMISSION_CAMERA_VIDEO_REQUEST_CODE);
        }

        /// <summary>
        /// Called from the upload with bytes sent and total size; the value is moved to the UI
        /// thread before it is written to the dialog. For example, 512000 of 2048000 bytes gives
        /// 25.
        /// </summary>
        private void ReportUploadProgress(long uploaded, long size)
        {
            Activity.RunOnUiThread(() => 
                {
                    _progressDialog.Progress = (int) (((float) uploaded/(float) size) * 100);
                });
        }

        /// <summary>
        /// Ignores a pull while a load is running; that load's completion stops the refresh
        /// spinner.
        /// </summary>
        private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            if (!_isReloadingData)
            {
                // Queue The Task And Timestamp
                _refreshedTimestamp = "Updating...";

                // Change The UI Of The Timestamp
                _toolBarBottom.FindViewById<TextView>(Resource.Id.attachments_refresh_timestamp).Text = _refreshedTimestamp;

                RefreshData();
            }
        }

        /// <summary>
        /// Shows the spinner before creating a new token, then downloads the item at this position.
        /// Success passes to LoadAttachment, which hides the spinner itself.
        /// </summary>
        private void OnDownloadClick (object sender, int position) 
        {
            // Download The Attachment
            ShowIndeterminateSpinningProgressDialog("Downloading...");
            _cancellationTokenSource = new CancellationTokenSource();

            eBusinessManager.DownloadAttachment(_agreement, _attachmentList.Items[position], _cancellationTokenSource)
                .ContinueWith((arg) => 
                    {
                        // A cancelled download does nothing, so the spinner is not hidden a second
                        // time and no error is shown. A failed one hides the spinner and shows the error.
                        if (!arg.IsCanceled) 
                        {
                            if (arg.Exception == null)
                            {
                                LoadAttachment(arg.Result);
                            }
                            else
                            {
                                _progressDialog.Hide();
                                ExceptionHandler.HandleException(Activity, arg.Exception.InnerException);
                            }
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Lists the item's details in a dialog; its DOWNLOAD button runs the same download path as
        /// the cell's download button, for the same position.
        /// </summary>
        private void OnViewDetailsClick (object sender, int position) 
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity)
                .SetTitle("Details")
                .SetAdapter(new AttachmentDetailsAdapter(_attachmentList.Items[position]), (EventHandler<DialogClickEventArgs>)null)
                .SetCancelable(false)
                .SetPositiveButton("DOWNLOAD", (s1, e1) => { OnDownloadClick (s1, position); })
                .SetNegativeButton("CANCEL", (EventHandler<DialogClickEventArgs>) null);

            AlertDialog dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Offers three sources, and args.Which is the index into the options array. The camera
        /// paths need both the Camera and WriteExternalStorage permissions. Without them, a request
        /// is made only on API 23 and above, and OnRequestPermissionsResult starts the camera
        /// later.
        /// </summary>
        private void AddAttachmentFAB_Click (object sender, EventArgs e) 
        {
            object[] options = { "Take Photo", "Take Video", "Choose From Library" };
            AttachmentDialogListAdapter listAdapter = new AttachmentDialogListAdapter(Activity, Resource.Layout.Template_AlertDialog_Option, options);

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle ("Add Attachment");
            builder.SetAdapter (listAdapter, (s, args) =>
                {
                    switch (args.Which) 
                    {
                        case 0: // Take Photo Option
                            {
                                if (CheckCameraHardware(Activity)) // This Device Has A Camera
                                {
                                    if (ContextCompat.CheckSelfPermission (Activity, Android.Manifest.Permission.Camera) == Permission.Granted &&
                                        ContextCompat.CheckSelfPermission (Activity, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted) 
                                    {
                                        StartCameraImageIntent ();
                                    } 
                                    else if (Build.VERSION.SdkInt >= BuildVersionCodes.M) 
                                    {
                                        // Runtime Permissions Are Only Requested From API Level 23
                                        RequestPermissions (new string[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage }, PERMISSION_CAMERA_IMAGE_REQUEST_CODE);
                                    }
                                } 
                                else // No Camera On This Device
                                {
                                    // The same builder, which still holds the option list, gets a
                                    // title and message and is shown again.
                                    builder.SetTitle ("No App Available");
                                    builder.SetMessage ("This device does not have an app capable of taking photos");
                                    builder.Show ();
                                }
                            }
                            break;
                        case 1: // Take Video Option
                            {
                                if (CheckCameraHardware (Activity)) // This Device Has A Camera
                                {       
                                    if (ContextCompat.CheckSelfPermission (Activity, Android.Manifest.Permission.Camera) == Permission.Granted &&
                                        ContextCompat.CheckSelfPermission (Activity, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted) 
                                    {
                                        StartCameraVideoIntent ();
                                    } 
                                    else if (Build.VERSION.SdkInt >= BuildVersionCodes.M) 
                                    {
                                        // Runtime Permissions Are Only Requested From API Level 23
                                        RequestPermissions (new string[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage }, PERMISSION_CAMERA_VIDEO_REQUEST_CODE);
                                    }
                                } 
                                else // No Camera On This Device
                                {
                                    builder.SetTitle ("No App Available");
                                    builder.SetMessage ("This device does not have an app capable of taking videos");
                                    builder.Show ();
                                }
                            }
                            break;

                        case 2: // Choose From Library Option
                            {
                                // Start Gallery Intent
                                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) 
                                {
                                    Intent galleryIntent = new Intent ();                           
                                    string[] mimetypes = { "image/*", "video/*", "application/pdf", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", 
                                        "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/vnd.ms-excel",
                                        "application/msword", "application/plain", "text/plain" };
                                    galleryIntent.PutExtra (Intent.ExtraMimeTypes, mimetypes);
                                    galleryIntent.SetType ("*/*");
                                    galleryIntent.SetAction (Intent.ActionOpenDocument);
                                    galleryIntent.AddCategory (Intent.CategoryOpenable);
                                    StartActivityForResult (galleryIntent, (int) ActivityResult.SelectFile);
                                } 
                                else 
                                {
                                    Intent galleryIntent = new Intent ();   
                                    // Before KitKat a single comma-separated type string is set
                                    // and a chooser wraps the get-content intent.
                                    galleryIntent.SetType ("image/*,video/*,application/pdf,application/vnd.openxmlformats-officedocument.spreadsheetml.sheet,application/vnd.openxmlformats-officedocument.wordprocessingml.document, application/vnd.ms-excel,application/msword,application/plain,text/plain");
                                    galleryIntent.SetAction (Intent.ActionGetContent);
                                    StartActivityForResult (Intent.CreateChooser (galleryIntent, "Select Attachment"), (int) ActivityResult.SelectFile);
                                }
                            }
                            break;
                    }
                });
            // The options dialog is shown after its selection handler is registered.
            builder.Show();
        }
    }
}
