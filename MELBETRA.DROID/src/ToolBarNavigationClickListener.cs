/*
 * Dismisses the dialog fragment passed to its constructor whenever the view it is attached to is
 * clicked.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Views;

namespace MELBETRA.DROID
{
	public class ToolBarNavigationClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
	{
		private DialogFragment _fragment;

		public ToolBarNavigationClickListener(DialogFragment fragment)
		{
			_fragment = fragment;
		}

		public void OnClick(View v)
		{
			_fragment.Dismiss();
		}
	}
}
