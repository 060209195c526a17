using Android.App;
using Android.Content;
using Android.OS;
using Com.Sinch.Android.Rtc;
using driver.v2.Droid.Activities.VoiceCall;

namespace driver.v2.Droid.Services
{
    /// <summary>
    /// The bound service that keeps the in-app voice client and its call while screens come and
    /// go. Every screen binds to it (BaseActivity) and talks to it through SinchServiceInterface.
    /// </summary>
    [Service]
    public class SinchService : Service
    {
        /// <summary>
        /// Intent extra naming the call a call screen shows.
        /// </summary>
        public const string CALL_ID = "CALL_ID";

        /// <summary>
        /// The voice client started for the driver; null while stopped.
        /// </summary>
        internal SinchClient Client { get; set; }

        internal TalderoVoIPCall CurrentCall { get; set; }

        public override IBinder OnBind(Intent intent)
        {
            return new SinchServiceInterface(this);
        }
    }
}
