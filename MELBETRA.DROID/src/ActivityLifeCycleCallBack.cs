/*
 * Keeps App.CurrentActivity pointing at the resumed activity, and re-shows the app's update or
 * connection alert when a new activity resumes after one was destroyed with that alert up.
 * OnTrimMemory with UiHidden marks the app as in the background, and the next resume calls
 * WillEnterForeground instead of restoring a dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace MELBETRA.DROID
{
    public class ActivityLifeCycleCallBack:  Java.Lang.Object, Application.IActivityLifecycleCallbacks, IComponentCallbacks2
    {
        App _application;
        bool _updateDialogWasShowing;
        bool _connectionDialogWasShowing;
        bool _isInBackground;

        public ActivityLifeCycleCallBack()
        {
            _application = (App)Application.Context;
            _updateDialogWasShowing = false;
            _connectionDialogWasShowing = false;
            _isInBackground = false;
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
            // Recorded before ClearReferences runs; the next OnActivityResumed dismisses the old
            // dialog and shows it again on the new activity.
            _updateDialogWasShowing = _application.IsUpdateDialogShowing();
            _connectionDialogWasShowing = _application.IsConnectionDialogShowing();
            ClearReferences(activity);
        }

        public void OnActivityPaused(Activity activity)
        {
            ClearReferences(activity);
        }

        public void OnActivityResumed(Activity activity)
        {
            _application.CurrentActivity = activity;

            // In this branch the saved dialog flags are left set, so they are handled at a later
            // resume.
            if (_isInBackground)
            {
                _isInBackground = false;
                _application.WillEnterForeground(activity);
            }
            else
            {
                // If both were showing, only the update alert is re-shown; the connection flag
                // stays set for a later resume.
                if (_updateDialogWasShowing)
                {
                    _updateDialogWasShowing = false;
                    _application.DismissUpdateDialog();
                    _application.ShowUpdateAlert(activity);
                }
                else if (_connectionDialogWasShowing)
                {
                    _connectionDialogWasShowing = false;
                    _application.DismissConnectionDialog();
                    _application.ShowInternetConnectionAlert(activity);
                }
            }
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void OnTrimMemory(TrimMemory level)
        {
            if (level == TrimMemory.UiHidden)
            {
                _isInBackground = true;
            }
        }

        public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public void OnLowMemory()
        {
        }

        void ClearReferences(Activity activity)
        {
            var currActivity = _application.CurrentActivity;
            // Cleared only when the leaving activity is still the current one, so a late pause or
            // destroy does not wipe out an activity that has already resumed.
            if (activity.Equals(currActivity))
            {
                _application.CurrentActivity = null;
            }
        }
    }
}
