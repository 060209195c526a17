using Android.OS;
using Com.Sinch.Android.Rtc;
using driver.v2.Droid.Services;
using Utilities;

namespace driver.v2.Droid.Activities.VoiceCall
{
    /// <summary>
    /// What a screen bound to the SinchService may do: start the voice client for the driver,
    /// place a call and see the call in progress. A call coming in while none is in progress
    /// becomes the current call and is announced through TalderoNotificationCenter.
    /// </summary>
    public class SinchServiceInterface : Binder
    {
        readonly SinchService service;

        public SinchServiceInterface(SinchService service)
        {
            this.service = service;
        }

        public bool IsStarted()
        {
            return service.Client != null;
        }

        public void StartClient(string userId)
        {
            service.Client = new SinchClient(userId);
            service.Client.IncomingCall += call =>
            {
                if (GetCurrentCall() != null)
                {
                    call.Hangup();
                    return;
                }
                service.CurrentCall = new TalderoVoIPCall(call, call.RemoteUserId);
                TalderoNotificationCenter.PublishOnIncomingCall();
            };
            service.Client.Start();
        }

        public void StopClient()
        {
            service.CurrentCall?.Hangup();
            service.CurrentCall = null;
            service.Client?.Terminate();
            service.Client = null;
        }

        /// <summary>
        /// Null when the client is not started or a call is already in progress.
        /// </summary>
        public TalderoVoIPCall CallUser(string callId, string displayName)
        {
            if (!IsStarted() || GetCurrentCall() != null)
            {
                return null;
            }
            service.CurrentCall = new TalderoVoIPCall(service.Client.CallUser(callId), displayName);
            return service.CurrentCall;
        }

        /// <summary>
        /// The call in progress; an ended call is dropped.
        /// </summary>
        public TalderoVoIPCall GetCurrentCall()
        {
            if (service.CurrentCall != null && service.CurrentCall.State == TalderoVoIPCall.CallState.Ended)
            {
                service.CurrentCall = null;
            }
            return service.CurrentCall;
        }
    }
}
