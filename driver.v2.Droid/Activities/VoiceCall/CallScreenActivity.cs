/*
 * Shows the call the bound service holds. The call is looked up in OnServiceConnected, once the
 * screen is bound, and its name and state are filled in; the state label is then refreshed on
 * every StateChanged event. Hanging up ends the call if one was found, and leaves for
 * OnlineActivity either way.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using driver.v2.Droid.Services;

namespace driver.v2.Droid.Activities.VoiceCall
{
    /// <summary>
    /// The voice call in progress (extra SinchService.CALL_ID, or the service's current call):
    /// who and its state as it changes; hanging up goes back to the screen of the ride.
    /// </summary>
    [Activity(Label = "CallScreenActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CallScreenActivity : BaseActivity
    {
        TalderoVoIPCall call;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.call_screen);

            FindViewById<View>(Resource.Id.btnHangup).Click += (sender, e) =>
            {
                call?.Hangup();
                MoveToNextScreen(typeof(OnlineActivity));
            };
        }

        protected override void OnServiceConnected()
        {
            base.OnServiceConnected();

            call = GetSinchServiceInterface().GetCurrentCall();
            string callId = Intent.GetStringExtra(SinchService.CALL_ID);
            // With no CALL_ID extra any current call is accepted; an extra naming a different call
            // id is treated like no call, so call stays null and hanging up only leaves the
            // screen.
            if (call == null || (callId != null && call.CallId != callId))
            {
                call = null;
                FindViewById<TextView>(Resource.Id.callState).Text = "Call ended";
                return;
            }
            FindViewById<TextView>(Resource.Id.callerName).Text = call.DisplayName;
            ShowState(call);
            call.StateChanged += ShowState;
        }

        void ShowState(TalderoVoIPCall call)
        {
            // ToString shows the mapped enum name, such as Ringing or Established.
            FindViewById<TextView>(Resource.Id.callState).Text = call.State.ToString();
        }
    }
}
