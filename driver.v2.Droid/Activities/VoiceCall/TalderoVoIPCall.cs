using System;
using Sinch = Com.Sinch.Android.Rtc;

namespace driver.v2.Droid.Activities.VoiceCall
{
    /// <summary>
    /// One in-app voice call with the passenger, as kept by the SinchService: the voice client's call
    /// and the name it is shown with.
    /// </summary>
    public class TalderoVoIPCall
    {
        public enum CallState
        {
            Initiating,
            Ringing,
            Established,
            Ongoing,
            Incoming,
            Outgoing,
            Ended
        }

        readonly Sinch.Call call;

        public TalderoVoIPCall(Sinch.Call call, string displayName)
        {
            this.call = call;
            DisplayName = displayName;
            call.StateChanged += c => StateChanged?.Invoke(this);
        }

        public string CallId => call.CallId;
        public string DisplayName { get; }

        /// <summary>
        /// Raised on the UI thread when State changes.
        /// </summary>
        public event Action<TalderoVoIPCall> StateChanged;

        public CallState State
        {
            get
            {
                switch (call.State)
                {
                    case Sinch.CallState.Initiating:
                        return CallState.Initiating;
                    case Sinch.CallState.Progressing:
                        return call.Incoming ? CallState.Incoming : CallState.Ringing;
                    case Sinch.CallState.Established:
                        return CallState.Established;
                    default:
                        return CallState.Ended;
                }
            }
        }

        public void Answer()
        {
            call.Answer();
        }

        public void Hangup()
        {
            call.Hangup();
        }
    }
}
