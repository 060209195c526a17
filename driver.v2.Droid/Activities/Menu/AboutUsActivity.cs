/*
 * Shows the app's full version string beneath the About Us layout.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace driver.v2.Droid.Activities.Menu
{
    [Activity(Label = "AboutUsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AboutUsActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.about_us);

            FindViewById<TextView>(Resource.Id.versionText).Text = "Version " + MainApplication.getFullVersionString();
        }
    }
}
