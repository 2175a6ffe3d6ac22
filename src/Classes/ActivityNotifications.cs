using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Mobile;
using Mobile.Droid;
using System;

namespace Classes
{
    /// <summary>
    /// Started service that posts a notification every minute from a background thread for as long
    /// as the service lives.
    /// </summary>
    [Service]
    public class ActivityNotifications : Android.App.Service
    {
        #region Variables
        const int int_notification_id = 9000;
        /// <summary>
        /// Set while the loop runs, so a repeated start adds no second loop; OnDestroy clears it.
        /// </summary>
        volatile bool boo_running;
        #endregion
        public override void OnCreate()
        {
            base.OnCreate();
        }
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // The thread only runs until the first await; after that the loop continues on
            // thread-pool threads.
            if (!boo_running)
            {
                boo_running = true;
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    CheckForActivity();
                })).Start();
            }

            // The base result is passed back as is, so the restart-after-kill behaviour is the
            // platform default.
            return base.OnStartCommand(intent, flags, startId);
        }

        /// <summary>
        /// Async void with no try: an exception here cannot be caught by a caller and will crash
        /// the process.
        /// </summary>
        private async void CheckForActivity()
        {
            // Stopping the service ends the loop after its current wait.
            while (true)
            {
                await System.Threading.Tasks.Task.Delay(60000);
                if (!boo_running)
                {
                    return;
                }

                Intent resultIntent = new Intent(this, typeof(SplashScreen));

                global::Android.Support.V4.App.TaskStackBuilder stackBuilder = global::Android.Support.V4.App.TaskStackBuilder.Create(this);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(SplashScreen)));
                stackBuilder.AddNextIntent(resultIntent);
                // CancelCurrent replaces the previous pending intent on every pass, so only the
                // newest one is live.
                PendingIntent resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.CancelCurrent);

                global::Android.Support.V4.App.NotificationCompat.Builder builder = new global::Android.Support.V4.App.NotificationCompat.Builder(this)
                      .SetAutoCancel(true) // dismiss the notification from the notification area when the user clicks on it
                      .SetContentIntent(resultPendingIntent) // start up this activity when the user clicks the intent.
                      .SetContentTitle("Button Clicked") // Set the title"Button Clicked", // the message to display.
                      .SetNumber(12) // This sets the number at the end of the notification
                      .SetSmallIcon(Resource.Drawable.ic_main_logo) // This is the icon to display
                      .SetContentText(string.Format("The button has been clicked {0} times.", 12)); // the message to display.

                global::Android.App.NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

                // The fixed id makes each pass replace the last notification instead of stacking a
                // new one.
                notificationManager.Notify(GlobalVariables.INT_ANDROID_NOTIFICATION_ID, builder.Build());
            }  
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            boo_running = false;
            base.OnDestroy();
        }
    }
}
