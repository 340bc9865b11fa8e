/*
 * Turns a failure into an alert dialog with a title, a message and one OK button. HandleException
 * picks one of three fixed texts by the exception's type and hands them to HandleError, which
 * builds the dialog on the given context and shows it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Tells the user about a failure in an alert with an OK button.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void HandleError(Context context, string title, string message)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(context);
            alert.SetTitle(title);
            alert.SetMessage(message);
            // The empty handler is enough: tapping the button closes the dialog, and nothing else
            // follows.
            alert.SetNeutralButton("OK", (sender, e) =>
            {
            });
            alert.Show();
        }

        /// <summary>
        /// Receives the inner exception of a faulted task.
        /// </summary>
        public static void HandleException(Context context, Exception exception)
        {
            if (exception is HttpRequestException || exception is WebException)
            {
                HandleError(context, "Connection Error", "The server could not be reached. Please check your internet connection and try again.");
            }
            else if (exception is TaskCanceledException || exception is TimeoutException)
            {
                HandleError(context, "Request Timed Out", "The server took too long to respond. Please try again.");
            }
            else
            {
                // Any type not matched above, including a null exception, gets the generic text.
                HandleError(context, "Error", "Something went wrong while loading the data. Please try again.");
            }
        }
    }
}
