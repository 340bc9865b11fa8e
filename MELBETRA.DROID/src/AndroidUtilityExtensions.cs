/*
 * Fades a view to a target alpha and applies the requested visibility once the fade ends. When
 * showing, the view is first set to transparent and visible, so the fade starts from zero. Each
 * call attaches a new listener that holds the view and target state and changes visibility only in
 * its end callback.
 */
using Android.Animation;
using Android.Views;
using System;

namespace MELBETRA.DROID
{
    public static class AndroidUtilityExtensions
    {
        public static void AnimateView(this View view, ViewStates viewState, 
            float alpha, int duration)
        {
            bool isVisible = (viewState == ViewStates.Visible);
            
            if (isVisible)
            {
                view.Alpha = 0;
                view.Visibility = ViewStates.Visible;
            }

            view.Animate()
                .SetDuration(duration)
                .Alpha(alpha)
                .SetListener(new AnimatorListenerAdapter(view, viewState));
        }

        public class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
        {
            private View _view;
            ViewStates _viewState;

            public AnimatorListenerAdapter(View view, ViewStates viewState)
            {
                _view = view;
                _viewState = viewState;
            }

            public void OnAnimationCancel(Animator animation)
            {
            }

            public void OnAnimationEnd(Animator animation)
            {
                // Hiding waits until here, so a view fading out stays visible until its alpha
                // animation completes.
                _view.Visibility = _viewState;
            }

            public void OnAnimationRepeat(Animator animation)
            {
            }

            public void OnAnimationStart(Animator animation)
            {
            }
        }
    }
}
