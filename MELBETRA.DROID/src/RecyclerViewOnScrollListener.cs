/*
 * A scroll listener that forwards every RecyclerView scroll callback to a parameterless action
 * passed in by the caller.
 */
using System;
using Android.Content;
using Android.Support.V7.Widget;

namespace MELBETRA.DROID
{
    public class RecyclerViewOnScrollListener : RecyclerView.OnScrollListener
    {
        private Action onScrolled;

        public RecyclerViewOnScrollListener(Context context,
                                            Action OnScrolledAction)
        {
            onScrolled = OnScrolledAction;
        }

        public override void OnScrolled (RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled (recyclerView, dx, dy);
            // The action runs on every callback, whatever dx and dy are, so any direction or
            // threshold check must live inside it.
            onScrolled();
        }
    }
}
