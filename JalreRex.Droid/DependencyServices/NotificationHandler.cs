/*
 * Shows a status-bar notification or a toast using the application context, so neither needs the
 * current activity.
 */
using JalreRex.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(JalreRex.Droid.DependencyServices.NotificationHandler))]
namespace JalreRex.Droid.DependencyServices
{
    public class NotificationHandler : INotificationHandler
    {
              
        public void Notify(string title, string text)
        {
            var context = Android.App.Application.Context;
            var notification = new Android.App.Notification.Builder(context)
                .SetContentTitle(title)
                .SetContentText(text)
                .SetAutoCancel(true)
                .Build();
            var manager = (Android.App.NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService);
            // Every notification uses id 0, so each new one replaces the previous one instead of
            // stacking.
            manager.Notify(0, notification);
        }

        public void MakeToast(string message, int duration)
        {
            // Any duration other than ToastDuration.Short maps to the long toast length.
            Android.Widget.Toast.MakeText(Android.App.Application.Context, message, (duration == JalreRex.Model.ToastDuration.Short ? Android.Widget.ToastLength.Short : Android.Widget.ToastLength.Long)).Show();
        }
    }
}
