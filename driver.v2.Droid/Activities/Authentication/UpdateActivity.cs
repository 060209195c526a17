/*
 * Shows the update layout, and its button opens this app's store listing, using the store app when
 * possible and the web page otherwise.
 */
using Android.App;
using Android.OS;
using Android.Content;
using System;
using Android.Net;

namespace driver.v2.Droid.Activities.Authentication
{
    [Activity(Label = "UpdateActivity")]
    public class UpdateActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Update);
            FindViewById(Resource.Id.btnUpdate).Click += delegate
            {
                goToStore();
            };

        }

        private void goToStore()
        {
            var appPackageName = Application.Context.PackageName;
            try
            {
                // The market scheme is tried first. If no activity handles it,
                // ActivityNotFoundException leads to the web URL. NewTask is needed because the
                // intent is started from the application context, not an activity.
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appPackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + appPackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
        } 
    }
}
