/*
 * Builds a plain-text invitation that names the signed-in driver and offers it to the apps able to
 * send text.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Model;

namespace driver.v2.Droid.Activities.Menu.InvitePassenger
{
    /// <summary>
    /// Shares an invitation to ride with Taldero through the apps that take text.
    /// </summary>
    [Activity(Label = "InvitePassengerActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class InvitePassengerActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.invite_passenger);

            FindViewById<View>(Resource.Id.btnInvite).Click += (sender, e) =>
            {
                // An ActionSend intent of type text/plain with the message in ExtraText, which is
                // what text-sharing apps receive.
                var share = new Intent();
                share.SetAction(Intent.ActionSend);
                share.SetType("text/plain");
                share.PutExtra(Intent.ExtraText, $"{TalderoDataStore.firstName} invites you to ride with Taldero.");
                // CreateChooser shows the app picker each time, rather than letting a remembered
                // default app send the text straight away.
                StartActivity(Intent.CreateChooser(share, "Invite a passenger"));
            };
        }
    }
}
