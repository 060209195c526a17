using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

namespace driver.v2.Droid.Services
{
    /// <summary>
    /// Started when the online screen goes to the background and stopped when it comes back: it
    /// keeps the process, and with it the online driver and the PubSub client, running, and tells
    /// the driver so with a notification.
    /// </summary>
    [Service]
    public class StayAliveService : Service
    {
        const int NotificationId = 21;
        const string ChannelId = "stay_alive";

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent?.Action == Common.Constants.Services.StopStayAliveIntentAction)
            {
                StopSelf();
                return StartCommandResult.NotSticky;
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(ChannelId, "Staying online", NotificationImportance.Default);
                ((NotificationManager)GetSystemService(NotificationService)).CreateNotificationChannel(channel);
            }

            var notification = new NotificationCompat.Builder(this, ChannelId)
                .SetContentTitle("Taldero Driver")
                .SetContentText("You are online and will keep receiving trip requests.")
                .SetSmallIcon(Resource.Mipmap.icon128)
                .Build();
            NotificationManagerCompat.From(this).Notify(NotificationId, notification);

            // Sticky: restarted by the system if the process is killed while the driver is online.
            return StartCommandResult.Sticky;
        }
    }
}
