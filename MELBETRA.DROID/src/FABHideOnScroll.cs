/*
 * Hides a floating action button when a vertical nested scroll leaves distance unconsumed toward
 * the end of the content, and shows it again for leftover distance in the other direction.
 * OnStartNestedScroll accepts vertical scrolls so that the coordinator then delivers
 * OnNestedScroll, which switches the button on the sign of that leftover distance.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Exposes the behavior to Java under this name, so a layout can name it as a view's behavior.
    /// </summary>
    [Register("MELBETRA.DROID.FABHideOnScroll")]
    public class FABHideOnScroll : CoordinatorLayout.Behavior
    {
        /// <summary>
        /// CoordinatorLayout uses this context-and-attributes constructor when it creates a
        /// behavior named in a layout.
        /// </summary>
        public FABHideOnScroll(Context context, IAttributeSet attrs) { }

        public override void OnNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View target, int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed)
        {
            base.OnNestedScroll(coordinatorLayout, child, target, dxConsumed, dyConsumed, dxUnconsumed, dyUnconsumed);
            // The child is cast as a FloatingActionButton. The visibility checks keep Hide or Show
            // from starting again while the button is already in that state.
            var fab = child.JavaCast<FloatingActionButton>();
            if (dyUnconsumed > 0 && fab.Visibility == ViewStates.Visible)
                fab.Hide(new HiddenListener());
            else if (dyUnconsumed < 0 && fab.Visibility != ViewStates.Visible)
                fab.Show();
        }

        /// <summary>
        /// Leaves the hidden button invisible rather than gone, since the coordinator sends no
        /// nested scroll to a gone child and the button could not show again.
        /// </summary>
        class HiddenListener : FloatingActionButton.OnVisibilityChangedListener
        {
            public override void OnHidden(FloatingActionButton fab)
            {
                fab.Visibility = ViewStates.Invisible;
            }
        }

        public override bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View directTargetChild, View target, int nestedScrollAxes)
        {
            // Only an axes value exactly equal to vertical is accepted here; any other value is
            // left to the base behavior.
            return nestedScrollAxes == Android.Support.V4.View.ViewCompat.ScrollAxisVertical || base.OnStartNestedScroll(coordinatorLayout, child, directTargetChild, target, nestedScrollAxes);
        }
    }
}
