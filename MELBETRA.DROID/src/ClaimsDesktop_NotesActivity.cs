/*
 * Lists the note history of one agreement in a pull-to-refresh list. The agreement comes in as XML
 * in the AGREEMENT_XML extra. RefreshData asks eBusinessManager for its notes, and back on the UI
 * thread LoadNoteList swaps them in and stamps the bottom toolbar with the update time. The note
 * list (as XML), the timestamp text and whether a fetch is still owed survive recreation through
 * the saved-instance bundle. The nested adapter reads the activity's fields directly and uses
 * _noteList and _isReloadingData to choose between notes, one loading row and one no-results row.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using MELBETRA.PortableLibrary;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MELBETRA.DROID
{
    [Activity(Label = "Agreement Notes")]
    public class ClaimsDesktop_NotesActivity : AppCompatActivity
    {
        private Toolbar _toolBar;
        private Toolbar _toolBarBottom;
        private RecyclerView _recyclerView;
        private RecyclerView.LayoutManager _layoutManager;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private NotesListAdapter _adapter;

        private Agreement _agreement;
        private NoteList _noteList;
        private string _refreshedTimestamp;

        /// <summary>
        /// _loadData says a fetch is still owed when OnCreate ends; _isReloadingData is true while
        /// a fetch runs and drives both the swipe guard and the adapter's loading row.
        /// </summary>
        private bool _loadData;
        private bool _isReloadingData;
        private const string LOAD_DATA_KEY = "PRELOAD_DATA";
        private const string NOTE_LIST_DATA_KEY = "NOTE_LIST_DATA";
        private const string REFRESHED_TIMESTAMP_DATA_KEY = "REFRESHED_TIMESTAMP_DATA";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // On restore the list and timestamp come from the bundle and no fetch is treated as
            // running; a missing load flag defaults to fetching.
            if (savedInstanceState != null) // Existing Activity.
            {
                // A missing or unreadable entry yields an empty list rather than an exception, as
                // GetNoteListFromXml shows.
                _noteList = GetNoteListFromXml(savedInstanceState.GetString(NOTE_LIST_DATA_KEY));
                _loadData = savedInstanceState.ContainsKey(LOAD_DATA_KEY) ? savedInstanceState.GetBoolean(LOAD_DATA_KEY) : true;
                _refreshedTimestamp = savedInstanceState.ContainsKey(REFRESHED_TIMESTAMP_DATA_KEY) ? savedInstanceState.GetString(REFRESHED_TIMESTAMP_DATA_KEY) : string.Empty;
                _isReloadingData = false;
            }
            else // New Activity.
            {
                _noteList = new NoteList();
                _loadData = true;
                // Placeholder shown in the bottom toolbar until the first fetch finishes.
                _refreshedTimestamp = "Updating...";
                // Set before SetRecyclerView so the adapter's first layout shows the loading row,
                // not the no-results row.
                _isReloadingData = true;
            }
            // The content view has to be set before the calls below, which all look up views in
            // it.
            SetContentView(Resource.Layout.ClaimsDesktop_NotesLayout);

            SetToolBar();
            SetToolBarBottom();
            SetAgreement();
            SetRecyclerView();
            SetSwipeRefreshLayout();
            // The flag is cleared before starting the fetch; a save while the fetch still runs
            // records true, so the restored activity fetches again.
            if (_loadData)
            {
                _loadData = false;
                RefreshData();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(NoteList));
            string noteListXml;
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    serializer.Serialize(xmlWriter, _noteList);
                    noteListXml = stringWriter.ToString();
                }
            }
            outState.PutString(NOTE_LIST_DATA_KEY, noteListXml);
            // The timestamp is saved as it stands, so a save during a fetch brings back the
            // Updating text along with a true load flag.
            outState.PutBoolean(LOAD_DATA_KEY, _loadData || _isReloadingData);
            outState.PutString(REFRESHED_TIMESTAMP_DATA_KEY, _refreshedTimestamp);
            base.OnSaveInstanceState(outState);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Detaches the refresh handler attached in SetSwipeRefreshLayout.
            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            OnBackPressed();
            return base.OnOptionsItemSelected(item);
        }

        private void SetToolBarBottom()
        {
            _toolBarBottom = FindViewById<Toolbar>(Resource.Id.ToolBarBottom);
            // Shows the restored timestamp or the Updating placeholder set in OnCreate.
            _toolBarBottom.FindViewById<TextView>(Resource.Id.refreshedTimestampTextView).Text = _refreshedTimestamp;
        }

        private void SetToolBar()
        {
            _toolBar = FindViewById<Toolbar>(Resource.Id.ToolBar);

            if (_toolBar != null)
            {
                SetSupportActionBar(_toolBar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
        }

        /// <summary>
        /// Any failure to deserialize, including a null string from a missing bundle key, is caught
        /// and replaced by an empty NoteList, so restoring never fails on this value.
        /// </summary>
        private NoteList GetNoteListFromXml(string noteListXml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(NoteList));
            NoteList noteList = new NoteList();
            try
            {
                noteList = (NoteList)serializer.Deserialize(new StringReader(noteListXml));
            }
            catch (Exception)
            {
                noteList = new NoteList();
            }

            return noteList;
        }

        /// <summary>
        /// A missing or malformed extra leaves an empty Agreement instead of throwing, and the
        /// fetch is then made with that empty object.
        /// </summary>
        private void SetAgreement()
        {
            string agreementXml = Intent.GetStringExtra("AGREEMENT_XML");
            XmlSerializer serializer = new XmlSerializer(typeof(Agreement));
            try
            {
                _agreement = (Agreement)serializer.Deserialize(new StringReader(agreementXml));
            }
            catch (Exception)
            {
                _agreement = new Agreement();
            }
        }

        private void SetRecyclerView()
        {
            _recyclerView = FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            _layoutManager = new LinearLayoutManager(this);
            // The adapter is handed the activity itself so it can read _noteList and
            // _isReloadingData each time the list asks for counts and rows.
            _adapter = new NotesListAdapter(this);

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);
        }

        private void SetSwipeRefreshLayout()
        {
            _swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.SwipeRefreshLayout);
            _swipeRefreshLayout.SetColorSchemeResources(Resource.Color.ItemGrey);
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
        }

        private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // A swipe while a fetch runs starts nothing new; the spinner it shows is turned off
            // when that fetch ends, in LoadNoteList or in the error branch of RefreshData.
            if (!_isReloadingData)
            {
                _refreshedTimestamp = "Updating...";
                _toolBarBottom.FindViewById<TextView>(Resource.Id.refreshedTimestampTextView).Text = _refreshedTimestamp;
                RefreshData();
            }
        }

        
        /// <summary>
        /// Runs on the UI thread from RefreshData's continuation. Clearing _isReloadingData before
        /// notifying lets the adapter switch from the loading row to the notes or to the no-results
        /// row.
        /// </summary>
        private void LoadNoteList(NoteList noteList)
        {
            _noteList.Items.Clear();
            // The activity's NoteList object stays the same; only its Items are replaced by the
            // fetched ones.
            _noteList.Items = noteList.Items;
            _isReloadingData = false;
            _swipeRefreshLayout.Refreshing = false;
            // The text has two lines: Updated, then the local time as abbreviated month, two-digit
            // day and four-digit year, followed by 12-hour time with seconds and an AM or PM
            // marker.
            _refreshedTimestamp = string.Format("Updated\n{0}", System.DateTime.Now.ToString("MMM dd, yyyy - h:mm:ss tt"));
            _toolBarBottom.FindViewById<TextView>(Resource.Id.refreshedTimestampTextView).Text = _refreshedTimestamp;
            // The row count may change (the single loading or empty row, or the notes), so every
            // row is bound again.
            _adapter.NotifyDataSetChanged();
        }

        private void RefreshData()
        {
            // Set before the request starts, so a swipe arriving meanwhile is ignored and a save
            // records that a fetch is still owed.
            _isReloadingData = true;
            // A failed request ends the load and shows the error, so a swipe can refresh again; the
            // scheduler keeps the UI updates on the creating thread.
            eBusinessManager.GetNoteHistory(_agreement).ContinueWith(arg =>
            {
                if (arg.Exception == null && !arg.IsCanceled)
                {
                    // arg.Result is read only here, where the task neither faulted nor was
                    // cancelled.
                    LoadNoteList(arg.Result);
                }
                else
                {
                    _isReloadingData = false;
                    _swipeRefreshLayout.Refreshing = false;
                    if (arg.Exception != null)
                    {
                        // A faulted task holds an AggregateException; its first inner exception,
                        // the one the request raised, is what gets reported.
                        ExceptionHandler.HandleException(this, arg.Exception.InnerException);
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Shows exactly one of three row kinds at a time. With 3 notes it reports 3 VIEW_ITEM
        /// rows; with none while a fetch runs, 1 VIEW_LOADING row; with none otherwise, 1
        /// VIEW_NO_RESULTS row.
        /// </summary>
        public class NotesListAdapter : RecyclerView.Adapter
        {
            const int VIEW_LOADING = 0;
            const int VIEW_ITEM = 1;
            const int VIEW_NO_RESULTS = 2;

            ClaimsDesktop_NotesActivity _activity;

            public NotesListAdapter(ClaimsDesktop_NotesActivity activity)
            {
                _activity = activity;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder vh;
                if (viewType == VIEW_ITEM)
                {
                    View itemLayout = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_AgreementNoteLayout, parent, false);
                    vh = new General_AgreementNoteViewHolder(itemLayout);
                }
                else if (viewType == VIEW_NO_RESULTS)
                {
                    View noResultsLayout = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CustomerSearch_NoResultsLayout, parent, false);
                    // Sizing the only row to the list's height makes the message fill the empty
                    // list.
                    noResultsLayout.LayoutParameters.Height = parent.Height;
                    vh = new General_NoResultsViewHolder(noResultsLayout);
                }
                else
                {
                    View loadItemLayout = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.General_ProgressBarLayout, parent, false);
                    // Same full-height sizing as the no-results row, on a grey background.
                    loadItemLayout.LayoutParameters.Height = parent.Height;
                    loadItemLayout.SetBackgroundColor(new Color(ContextCompat.GetColor(_activity, Resource.Color.ItemGrey)));
                    vh = new General_LoadingViewHolder(loadItemLayout);
                }

                return vh;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                NoteList noteList = _activity._noteList;
                if (holder.GetType() == typeof(General_AgreementNoteViewHolder))
                {
                    General_AgreementNoteViewHolder noteVh = holder as General_AgreementNoteViewHolder;

                    // position indexes Items directly, which holds because note holders are bound
                    // only while the list has notes, and ItemCount then equals Items.Count.
                    noteVh.dateModifiedTextView.Text = noteList.Items[position].DateModified.ToString();
                    noteVh.dateOpenedTextView.Text = noteList.Items[position].DateOpened.ToString();
                    noteVh.modifiedByTextView.Text = noteList.Items[position].ModifiedBy;
                    noteVh.openedByTextView.Text = noteList.Items[position].OpenedBy;
                    noteVh.noteTypeTextView.Text = noteList.Items[position].NoteType;
                    // From API level 24 the overload with a mode flag is used; both branches turn
                    // the parsed HTML into plain text with ToString, so markup styling is dropped
                    // and only the text remains.
                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.N)
                    {
                        noteVh.noteDescriptionTextView.Text = Html.FromHtml(noteList.Items[position].Text, FromHtmlOptions.ModeLegacy).ToString();
                    }
                    else
                    {
                        noteVh.noteDescriptionTextView.Text = Html.FromHtml(noteList.Items[position].Text).ToString();
                    }
                }
                else if (holder.GetType() == typeof(General_LoadingViewHolder))
                {
                    General_LoadingViewHolder loadingVh = holder as General_LoadingViewHolder;
                    loadingVh.progressBar.Indeterminate = true;
                }
                else if (holder.GetType() == typeof(General_NoResultsViewHolder))
                {
                    General_NoResultsViewHolder noResultsVh = holder as General_NoResultsViewHolder;
                    noResultsVh.noResultsTextView.Text = "No Notes To Display";
                }
            }

            public override int ItemCount
            {
                get
                {
                    NoteList noteList = _activity._noteList;
                    bool isReloading = _activity._isReloadingData;
                    if (noteList.Items.Count > 0)
                    {
                        return noteList.Items.Count;
                    }
                    else if (isReloading)
                    {
                        return 1; // Loading bar.
                    }
                    else
                    {
                        return 1; // No Results
                    }
                }
            }

            /// <summary>
            /// Uses the same branch order as ItemCount and ignores position, since all rows are of
            /// one kind at any moment.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                NoteList noteList = _activity._noteList;
                bool isReloading = _activity._isReloadingData;
                if (noteList.Items.Count > 0)
                {
                    return VIEW_ITEM;
                }
                else if (isReloading)
                {
                    return VIEW_LOADING;
                }
                else
                {
                    return VIEW_NO_RESULTS;
                }
            }
        }
    }
}
