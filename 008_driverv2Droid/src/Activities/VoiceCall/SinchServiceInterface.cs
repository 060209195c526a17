using Android.OS;
using driver.v2.Droid.Services;

namespace driver.v2.Droid.Activities.VoiceCall
{
    /// <summary>
    /// What a screen bound to the SinchService may do: start the voice client for the driver,
    /// place a call and see the call in progress.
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
            return service.UserId != null;
        }

        public void StartClient(string userId)
        {
            service.UserId = userId;
        }

        public void StopClient()
        {
            service.CurrentCall?.Hangup();
            service.CurrentCall = null;
            service.UserId = null;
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
            service.CurrentCall = new TalderoVoIPCall(displayName, TalderoVoIPCall.CallState.Initiating);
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
