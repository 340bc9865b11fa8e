/*
 * Shows the note history of an Agreement passed as XML in the "AGREEMENT_XML" extra. The notes sit
 * in a RecyclerView under a pull-to-refresh layout, and a bottom toolbar tells when the list was
 * last updated. RefreshData asks eBusinessManager for the notes; on the UI thread LoadNoteList
 * then swaps in the new items, stops the refreshing state and writes the timestamp. The adapter
 * reads _noteList and _isReloadingData from the activity: it shows the notes when any exist, else
 * a single loading row while reloading, else a single no-results row. Across recreation the list
 * (as NoteList XML), the timestamp and whether a load is still due are kept in the bundle.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Widget;
using Android.Views;
using Android.Support.V4.Widget;
using MELBETRA.PortableLibrary;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Runtime;
using Android.Support.V4.Content;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MELBETRA.DROID
{
    [Activity(Label = "Agreement Notes")]
    public class PPMDesktop_NotesActivity : AppCompatActivity
    {
        // UI Views
        private Toolbar _toolBar;
        private Toolbar _toolBarBottom;
        private RecyclerView _recyclerView;
        private RecyclerView.LayoutManager _layoutManager;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private NotesListAdapter _adapter;

        // Model Data
        private Agreement _agreement;
        private NoteList _noteList;
        /// <summary>
        /// Text of the bottom toolbar. It reads "Updating..." while a fetch runs, otherwise
        /// "Updated" and the local time of the last load, and it is saved across recreation.
        /// </summary>
        private string _refreshedTimestamp;
        /// <summary>
        /// Whether OnCreate should start a fetch. It is true on first creation; otherwise it is
        /// taken from the bundle.
        /// </summary>
        private bool _loadData;
        /// <summary>
        /// True while a fetch runs. It makes an empty list show the loading row and makes
        /// pull-to-refresh ignore new pulls.
        /// </summary>
        private bool _isReloadingData;

        // Key data for saving state parameters
        private const string LOAD_DATA_KEY = "PRELOAD_DATA";
        private const string NOTE_LIST_DATA_KEY = "NOTE_LIST_DATA";
        private const string REFRESHED_TIMESTAMP_DATA_KEY = "REFRESHED_TIMESTAMP_DATA";

        public class NotesListAdapter : RecyclerView.Adapter
        {
            // Define view types enumeration
            private const int VIEW_LOADING = 0;
            /// <summary>
            /// Values returned by GetItemViewType and matched by OnCreateViewHolder. Any value
            /// other than item or no results gets the loading layout.
            /// </summary>
            private const int VIEW_ITEM = 1;
            private const int VIEW_NO_RESULTS = 2;

            // Define a field for the activity
            private PPMDesktop_NotesActivity _activity;

            // Pass in the activity
            public NotesListAdapter(PPMDesktop_NotesActivity activity)
            {
                _activity = activity;
            }

            // Create new views (invoked by the layout manager)
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder viewHolder = null;

                // Setup our view holder
                if (viewType == VIEW_ITEM)
                {
                    View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.Item_Note, parent, false);
                    viewHolder = new General_AgreementNoteViewHolder(itemView);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.Item_NoResults, parent, false);
                    // The placeholder row takes the list's full height, so its message or spinner
                    // fills the view.
                    itemView.LayoutParameters.Height = parent.Height;
                    viewHolder = new General_NoResultsViewHolder(itemView);
                }
                else
                {
                    View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.Item_LoadingIndicator, parent, false);
                    itemView.LayoutParameters.Height = parent.Height;
                    itemView.SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(_activity, Resource.Color.common_grey)));
                    viewHolder = new General_LoadingViewHolder(itemView);
                }
                return viewHolder;
            }

            // Replace the contents of a view (invoked by the layout manager)
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var noteList = _activity._noteList;

                // These are exact type matches, so a subclass of one of these holders would be
                // bound by no branch.
                if (holder.GetType() == typeof(General_AgreementNoteViewHolder))
                {
                    var agreementNoteViewHolder = holder as General_AgreementNoteViewHolder;

                    // The position indexes _noteList directly. This branch is reached only when
                    // the list has items, since otherwise the view type is loading or no results.
                    agreementNoteViewHolder.dateModifiedTextView.Text = noteList.Items[position].DateModified.ToString();
                    agreementNoteViewHolder.dateOpenedTextView.Text = noteList.Items[position].DateOpened.ToString();
                    agreementNoteViewHolder.modifiedByTextView.Text = noteList.Items[position].ModifiedBy;
                    agreementNoteViewHolder.openedByTextView.Text = noteList.Items[position].OpenedBy;
                    agreementNoteViewHolder.noteTypeTextView.Text = noteList.Items[position].NoteType;

                    // The one-argument FromHtml is deprecated from API level N, and ModeLegacy
                    // keeps the older parsing. ToString drops the spans, so the note shows as
                    // plain text with its tags removed.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                    {
                        agreementNoteViewHolder.noteDescriptionTextView.Text = Html.FromHtml(noteList.Items[position].Text, FromHtmlOptions.ModeLegacy).ToString();   
                    }
                    else
                    {
                        agreementNoteViewHolder.noteDescriptionTextView.Text = Html.FromHtml(noteList.Items[position].Text).ToString();   
                    }
                }
                else if (holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    var loadingViewHolder = holder as General_LoadingViewHolder;
                    loadingViewHolder.progressBar.Indeterminate = true;
                }
                else if (holder.GetType() == typeof(General_NoResultsViewHolder))
                {
                    var notesNoResultsViewHolder = holder as General_NoResultsViewHolder;
                    notesNoResultsViewHolder.noResultsTextView.Text = "No Notes To Display";
                }
            }

            // Return the total of the list items (invoked by the layout manager)
            public override int ItemCount
            {
                get
                {
                    var noteList = _activity._noteList;
                    bool isReloadingData = _activity._isReloadingData;

                    // Example: 5 notes give 5 rows, and 0 notes give 1 row either way. Whether
                    // that row shows loading or no results is chosen in GetItemViewType.
                    if (noteList.Items.Count > 0)
                    {
                        return noteList.Items.Count;
                    }
                    else if (isReloadingData)
                    {
                        return 1; // Empty view with loading view
                    }
                    else
                    {
                        return 1; // Empty view
                    }
                }
            }

            public override int GetItemViewType(int position)
            {
                var noteList = _activity._noteList;
                bool isReloadingData = _activity._isReloadingData;

                // Mirrors the three cases of ItemCount, so the single row of an empty list gets
                // the matching layout.
                if (noteList.Items.Count > 0)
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
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Handle the saving instance state bundle
            if (savedInstanceState != null)
            {
                // An absent or unreadable list becomes an empty NoteList (see GetNoteListFromXml).
                _noteList = GetNoteListFromXml(savedInstanceState.GetString(NOTE_LIST_DATA_KEY));
                // A missing flag counts as true, so a fetch starts.
                _loadData = savedInstanceState.ContainsKey(LOAD_DATA_KEY) ? savedInstanceState.GetBoolean(LOAD_DATA_KEY) : true;
                _refreshedTimestamp = savedInstanceState.ContainsKey(REFRESHED_TIMESTAMP_DATA_KEY) ? savedInstanceState.GetString(REFRESHED_TIMESTAMP_DATA_KEY) : String.Empty;
                // Restored state is shown as is with no loading placeholder; a load starts only if
                // the saved flag asks for one, as after a save made mid-load.
                _isReloadingData = false;
            }
            else
            {
                _noteList = new NoteList();
                _loadData = true;
                // First creation shows the loading row and "Updating..." until the fetch ends.
                _refreshedTimestamp = "Updating...";
                _isReloadingData = true;
            }

            // The views and the agreement are set up before RefreshData, because the fetch uses
            // _agreement and its results touch the toolbar, the refresh layout and the adapter.
            SetContentView(Resource.Layout.Activity_NotesList);
            SetToolbar();
            SetToolBarBottom();
            SetAgreement();
            SetRecyclerView();
            SetSwipeRefreshLayout();

            if (_loadData)
            {
                // Cleared before the fetch; a state saved mid-load still asks for a load on
                // restore, through _isReloadingData.
                _loadData = false;
                RefreshData();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The whole list is kept as XML text in the bundle and read back by
            // GetNoteListFromXml.
            var xmlSerializer = new XmlSerializer(typeof(NoteList));

            // Store the note list information
            string noteListXml;
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xmlSerializer.Serialize(xw, _noteList);
                    noteListXml = sw.ToString();
                }
            }

            outState.PutString(NOTE_LIST_DATA_KEY, noteListXml);
            // A load still running is started again on restore.
            outState.PutBoolean(LOAD_DATA_KEY, _loadData || _isReloadingData);
            // The timestamp is restored as is, so a rotated screen keeps showing the same update
            // time.
            outState.PutString(REFRESHED_TIMESTAMP_DATA_KEY, _refreshedTimestamp);

            base.OnSaveInstanceState(outState);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the pull handler added in SetSwipeRefreshLayout.
            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // No menu is inflated here, so the only item is the up arrow; any item goes back.
            OnBackPressed();
            return base.OnOptionsItemSelected(item);
        }

        /** Layout Methods **/
        private void SetToolBarBottom()
        {
            _toolBarBottom = FindViewById<Toolbar>(Resource.Id.ToolbarBottom);
            // Shows the restored or initial timestamp straight away.
            _toolBarBottom.FindViewById<TextView>(Resource.Id.RefreshedTextView).Text = _refreshedTimestamp; 
        }

        private void SetToolbar()
        {
            // Setup our toolbar
            _toolBar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            if (_toolBar != null)
            {
                SetSupportActionBar(_toolBar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        /** Data Methods **/
        private NoteList GetNoteListFromXml(string noteListXml)
        {
            var xmlDeserializer = new XmlSerializer(typeof(NoteList));
            var noteList = new NoteList();

            try
            {
                // Any failure, including a null string, yields an empty list instead of an
                // exception.
                noteList = (NoteList)xmlDeserializer.Deserialize(new StringReader(noteListXml));
            }
            catch (Exception)
            {
                noteList = new NoteList();
            }

            return noteList;
        }

        private void SetAgreement()
        {
            string agreementXml = Intent.GetStringExtra("AGREEMENT_XML");
            var xmlSerializer = new XmlSerializer(typeof(Agreement));

            try
            {
                // Unlike the details screen, a missing or bad extra gives an empty Agreement here,
                // which is then used for the fetch.
                _agreement = (Agreement)xmlSerializer.Deserialize(new StringReader(agreementXml));
            }
            catch (Exception)
            {
                _agreement = new Agreement();
            }
        }

        private void SetRecyclerView()
        {
            // Setup our recycler view
            _recyclerView = FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            _layoutManager = new LinearLayoutManager(this);
            _adapter = new NotesListAdapter(this); 
            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
        }

        private void SetSwipeRefreshLayout()
        {
            // Setup our swipe refresh view
            _swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.RefreshLayout);
            _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.common_yellow);
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
        }

        private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // A pull during a running fetch starts no second one. The spinner keeps going until
            // that fetch ends and LoadNoteList or the error path stops it.
            if (!_isReloadingData)
            {
                _refreshedTimestamp = "Updating...";
                _toolBarBottom.FindViewById<TextView>(Resource.Id.RefreshedTextView).Text = _refreshedTimestamp; 
                RefreshData();
            }
        }

        void LoadNoteList(NoteList noteList)
        {
            // Create our local copy of the note list
            _noteList.Items.Clear();
            // The old items are cleared, then _noteList takes the fetched list's Items.
            _noteList.Items = noteList.Items;

            _isReloadingData = false;
            _swipeRefreshLayout.Refreshing = false;

            // Writes "Updated", a line break and the local time in the given format, then puts
            // that text on the bottom toolbar.
            _refreshedTimestamp = String.Format("Updated\n{0}",
                DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt"));            _toolBarBottom.FindViewById<TextView>(Resource.Id.RefreshedTextView).Text = _refreshedTimestamp; 
            // The notes replace the placeholder row or the notes shown before, whose count may
            // differ.
            _adapter.NotifyDataSetChanged();
        }

        private void RefreshData()
        {
            // Set before the request, so an empty list shows the loading row and pulls are ignored
            // until the result arrives.
            _isReloadingData = true;

            // Load our agreement note history
            eBusinessManager.GetNoteHistory(_agreement)
                .ContinueWith(arg =>
                {
                    // Runs on the UI thread through the current synchronization context, so it can
                    // update views.
                    if (arg.Exception == null)
                    {
                        LoadNoteList(arg.Result);
                    }
                    else
                    {
                        // A failed request ends the load too, so the user can pull to try again.
                        _isReloadingData = false;
                        _swipeRefreshLayout.Refreshing = false;
                        _adapter.NotifyDataSetChanged();
                        // No error dialog is shown while the activity is closing.
                        if (!IsFinishing)
                            ExceptionHandler.HandleException(this, arg.Exception.InnerException);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
