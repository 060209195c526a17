using System;

namespace driver.v2.Droid.Activities.VoiceCall
{
    /// <summary>
    /// One in-app voice call with the passenger, as kept by the SinchService.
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

        public TalderoVoIPCall(string displayName, CallState state)
        {
            CallId = Guid.NewGuid().ToString();
            DisplayName = displayName;
            State = state;
        }

        public string CallId { get; }
        public string DisplayName { get; }
        public CallState State { get; private set; }

        public void Answer()
        {
            if (State == CallState.Incoming)
            {
                State = CallState.Established;
            }
        }

        public void Hangup()
        {
            State = CallState.Ended;
        }
    }
}
