/*
 * Holds the six text views of one agreement note row: when it was opened and by whom, the note
 * type, when it was last modified and by whom, and the description. The adapter fills them in on
 * each bind.
 */
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class General_AgreementNoteViewHolder : RecyclerView.ViewHolder
    {
        public TextView dateOpenedTextView { get; private set; }
        public TextView openedByTextView { get; private set; }
        public TextView noteTypeTextView { get; private set; }
        public TextView dateModifiedTextView { get; private set; }
        public TextView modifiedByTextView { get; private set; }
        public TextView noteDescriptionTextView { get; private set; }

        /// <summary>
        /// Lookups run once per holder. A missing id leaves the matching property null, because
        /// none of these views is checked here.
        /// </summary>
        public General_AgreementNoteViewHolder(View itemView) : base(itemView)
        {
            this.dateOpenedTextView = itemView.FindViewById<TextView>(Resource.Id.noteDateOpenedTextView);
            this.openedByTextView = itemView.FindViewById<TextView>(Resource.Id.noteOpenedByTextView);
            this.noteTypeTextView = itemView.FindViewById<TextView>(Resource.Id.noteTypeTextView);
            this.dateModifiedTextView = itemView.FindViewById<TextView>(Resource.Id.noteDateModifiedTextView);
            this.modifiedByTextView = itemView.FindViewById<TextView>(Resource.Id.noteModifiedByTextView);
            this.noteDescriptionTextView = itemView.FindViewById<TextView>(Resource.Id.noteDescriptionTextView);
        }
    }
}
