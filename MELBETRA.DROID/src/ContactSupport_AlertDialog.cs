/*
 * Builds a Contact Support dialog that lists each configured support phone number and dials the
 * one the user taps. The constructor reads three phone-number resources and keeps only the
 * non-empty ones. Each kept number adds a line to the prompt text and an entry to two parallel
 * lists, and the list view's tap handler relies on those lists. The builder's view, title and
 * cancel button are set last, so callers only need to call Show.
 */
using System.Collections.Generic;
using System.Text;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace MELBETRA.DROID
{
	public class ContactSupport_AlertDialog : AlertDialog.Builder
	{
		public ContactSupport_AlertDialog(Context context) : base(context)
		{
			var claimsAssistancePhoneNumber = context.Resources.GetString(Resource.String.claims_assistance_phone_number);
			var generalHelpPhoneNumber = context.Resources.GetString(Resource.String.general_help_phone_number);
			var preAuthorizationPhoneNumber = context.Resources.GetString(Resource.String.pre_auth_phone_number);
			var stringBuilder = new StringBuilder();
			// Labels and numbers are added in the same branches, so index i of supportType always
			// pairs with index i of phoneNumbers.
			var supportType = new List<string>();
			var phoneNumbers = new List<string>();

			View view = LayoutInflater.From(context).Inflate(Resource.Layout.phone_number_selection, null);
			TextView promptTextView = view.FindViewById<TextView>(Resource.Id.prompt_TextView);
			ListView phoneNumbersListView = view.FindViewById<ListView>(Resource.Id.phone_numbers_ListView);

			stringBuilder.AppendLine();
			stringBuilder.Append("What type of support do you need?");
			stringBuilder.AppendLine();

			// An empty resource adds neither a prompt line nor a row. Rows always follow the order
			// claims, pre-authorization, general help, so if pre-authorization is empty, position
			// 1 dials the general help number.
			if (!string.IsNullOrEmpty(claimsAssistancePhoneNumber))
			{
				stringBuilder.AppendLine();
				stringBuilder.AppendFormat("Claims Assistance : {0}", claimsAssistancePhoneNumber);
				supportType.Add("Claims Assistance");
				phoneNumbers.Add(claimsAssistancePhoneNumber);
			}

			if (!string.IsNullOrEmpty(preAuthorizationPhoneNumber))
			{
				stringBuilder.AppendLine();
				stringBuilder.AppendFormat("Pre-Authorization : {0}", preAuthorizationPhoneNumber);
				supportType.Add("Pre-Authorization");
				phoneNumbers.Add(preAuthorizationPhoneNumber);
			}

			if (!string.IsNullOrEmpty(generalHelpPhoneNumber))
			{
				stringBuilder.AppendLine();
				stringBuilder.AppendFormat("General Help : {0}", generalHelpPhoneNumber);
				supportType.Add("General Help");
				phoneNumbers.Add(generalHelpPhoneNumber);
			}

			phoneNumbersListView.Adapter = new ArrayAdapter(context, Resource.Layout.phone_support_selection_cell, supportType.ToArray());
			phoneNumbersListView.ChoiceMode = ChoiceMode.Single;

			phoneNumbersListView.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
			{
				// With CALL_PHONE granted, ACTION_CALL dials at once. Without it, nothing is
				// dialed, the permission is requested with code 0, and the user must tap the row
				// again.
				if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.CallPhone) == Permission.Granted)
				{
					var intent = new Intent(Intent.ActionCall, Uri.Parse("tel:" + phoneNumbers[e.Position]));
					context.StartActivity(intent);
				}
				else
				{
					ActivityCompat.RequestPermissions((Android.App.Activity)context, new string[] { Manifest.Permission.CallPhone }, 0);
				}
			};

			promptTextView.Text = stringBuilder.ToString();

			SetView(view);
			SetTitle("Contact Support");
			// A null listener means CANCEL only dismisses the dialog.
			SetNegativeButton("CANCEL", (System.EventHandler<DialogClickEventArgs>)null);
		}
	}
}
