using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

namespace MELBETRA.DROID
{
    /// <summary>
    /// The tutorial shown after a user's first login (int extra ONBOARDING_TYPE, a
    /// UserOnboardingType). Done marks it viewed and opens the user's menu.
    /// </summary>
    [Activity(Label = "Welcome", NoHistory = true)]
    public class OnboardingActivity : AppCompatActivity
    {
        UserOnboardingType _onboardingType;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.onboarding);

            _onboardingType = (UserOnboardingType)Intent.GetIntExtra("ONBOARDING_TYPE", (int)UserOnboardingType.Client);

            FindViewById<TextView>(Resource.Id.onboarding_TextView).Text = Resources.GetString(_onboardingType == UserOnboardingType.Client
                ? Resource.String.onboarding_client_text : Resource.String.onboarding_customer_text);
            FindViewById<Button>(Resource.Id.onboarding_DoneButton).Click += DoneButton_Click;
        }

        void DoneButton_Click(object sender, EventArgs e)
        {
            SharedPreferencesManager.SetViewedTutorial(this, _onboardingType);

            // The intent is reused so the extras the login gave (the customer's) reach the menu.
            Intent.SetClass(this, _onboardingType == UserOnboardingType.Client ? typeof(Client_MenuActivity) : typeof(Customer_MenuActivity));
            StartActivity(Intent);
            OverridePendingTransition(Resource.Animation.enter, Resource.Animation.stay);
        }
    }
}
