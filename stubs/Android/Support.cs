// Stand-in for the Android support libraries and Android.Resource (not the real libraries): only the
// members the app calls. Namespaces the app names in a using and takes nothing from hold one
// internal placeholder each, so that they exist.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public partial class Id
        {
            public const int Home = 16908332;
        }

        public partial class Drawable
        {
            public const int IcDialogAlert = 17301543;
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// The toolbar is ignored and a new action bar is made on each call. On Android, the
        /// toolbar itself becomes the activity's action bar.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class ActionBar
    {
        internal bool boo_home_as_up;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => boo_home_as_up = showHomeAsUp;
    }

    public class AlertDialog : Dialog
    {
        AlertDialog(Context context) : base(context) { }

        public class Builder
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.str_title = title; return this; }
            public Builder SetMessage(string message) { dialog.str_message = message; return this; }
            /// <summary>
            /// The icon id is ignored here. Android's builder shows the icon in the dialog's title.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetCancelable(bool cancelable) { dialog.boo_cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -1);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -2);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler, -3);

            Builder Button(string text, EventHandler<DialogClickEventArgs> handler, int which)
            {
                dialog.buttons.Add((text, handler, which));
                return this;
            }

            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public string Title { get; set; }

        /// <summary>
        /// Does nothing here. Android's Toolbar changes the color of its title.
        /// </summary>
        public void SetTitleTextColor(Color color) { }

        internal override string Describe() => "title=\"" + Title + "\"";
    }

    public class SwitchCompat : Android.Widget.CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
    }

    public class ListViewCompat : Android.Widget.ListView
    {
        public ListViewCompat(Context context) : base(context) { }
    }
}

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : Android.Widget.ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
    }
}

namespace Android.Support.V4.App
{
    public class TaskStackBuilder
    {
        Intent int_next;

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();

        /// <summary>The app's activities declare no parent, so there is nothing to add.</summary>
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass) => this;

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            int_next = nextIntent;
            return this;
        }

        /// <summary>
        /// The request code and flags are ignored, and only the last added intent is kept. The real
        /// builder's pending intent starts the whole stack of intents that were added.
        /// </summary>
        public PendingIntent GetPendingIntent(int requestCode, int flags) => new PendingIntent { intent = int_next };
    }

    public class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder SetAutoCancel(bool autoCancel) { notification.boo_auto_cancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.pin_content = intent; return this; }
            public Builder SetContentTitle(string title) { notification.str_title = title; return this; }
            public Builder SetContentText(string text) { notification.str_text = text; return this; }
            public Builder SetNumber(int number) { notification.int_number = number; return this; }
            public Builder SetSmallIcon(int icon) { notification.int_small_icon = icon; return this; }
            public Notification Build() => notification;
        }
    }
}

namespace Android.Media { class Placeholder { } }
namespace Android.Util { class Placeholder { } }
namespace Android.Support.V4.View { class Placeholder { } }
namespace Android.Support.V4.Graphics.Drawable { class Placeholder { } }
