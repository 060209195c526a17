/*
 * Lets the driver answer or decline the call the bound service reports as current. The call is
 * fetched in OnServiceConnected; until then, or if the service has none, call stays null.
 * Answering passes the call's id to CallScreenActivity, so that screen shows only this call. With
 * no call, answer just goes back to OnlineActivity, like decline without the hangup.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using driver.v2.Droid.Services;

namespace driver.v2.Droid.Activities.VoiceCall
{
    /// <summary>
    /// A call coming in from the passenger: answering opens the call screen, declining ends it and
    /// goes back to the screen of the ride.
    /// </summary>
    [Activity(Label = "IncomingCallScreenActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class IncomingCallScreenActivity : BaseActivity
    {
        TalderoVoIPCall call;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.incoming_call_screen);

            FindViewById<View>(Resource.Id.btnAnswer).Click += (sender, e) =>
            {
                if (call == null)
                {
                    MoveToNextScreen(typeof(OnlineActivity));
                    return;
                }
                // The call is answered before the call screen opens, and the CALL_ID extra set
                // below lets that screen check it is still the current call.
                call.Answer();
                var intent = new Intent(this, typeof(CallScreenActivity));
                intent.PutExtra(SinchService.CALL_ID, call.CallId);
                RestartActivity(intent);
            };
            FindViewById<View>(Resource.Id.btnDecline).Click += (sender, e) =>
            {
                call?.Hangup();
                MoveToNextScreen(typeof(OnlineActivity));
            };
        }

        protected override void OnServiceConnected()
        {
            base.OnServiceConnected();

            call = GetSinchServiceInterface().GetCurrentCall();
            // GetCurrentCall returns null both when there is no call and when the current one has
            // Ended, so either case shows the ended text.
            FindViewById<TextView>(Resource.Id.callerName).Text = call?.DisplayName ?? "The call has ended";
        }
    }
}
