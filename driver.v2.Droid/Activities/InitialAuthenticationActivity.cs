using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using driver.v2.Droid.Activities.Authentication;
using driver.v2.Droid.Activities.Authentication.Register;

namespace driver.v2.Droid.Activities
{
    /// <summary>
    /// The launcher and the root the flow returns to after sign-out or registration: Log in or
    /// Sign up; it opens the update screen when the server says this version needs an update.
    /// </summary>
    [Activity(Label = "Taldero Driver", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class InitialAuthenticationActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.initial_authentication);

            FindViewById<View>(Resource.Id.btnLogIn).Click += (sender, e) => openActivity(typeof(LoginActivity));
            FindViewById<View>(Resource.Id.btnSignUp).Click += (sender, e) => openActivity(typeof(CreateAccountActivity));

            // The server calls back only when this version needs an update.
            Singleton.driver.userManager.getAppVersionUpdate(MainApplication.getVersionString(), MainApplication.getVersionIdString(),
                update => RunOnUiThread(() => openActivity(typeof(UpdateActivity))));
        }
    }
}
