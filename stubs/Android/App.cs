// Stand-in for Android.App, Android.OS, Android.Runtime, Java.Lang and Java.IO (not the real
// platform): only the members the app calls, keeping their state and calling back as a device does.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    /// <summary>
    /// Only Canceled is defined, unlike Android's Result, which also has Ok and FirstUser, so
    /// SetResult can be given only Canceled by name.
    /// </summary>
    public enum Result { Canceled = 0 }

    public class Activity : Context
    {
        internal enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }
        internal State state;
        internal View content;
        internal Menu menu;
        internal View focused;
        internal Activity result_to;
        internal int request_code = -1;
        internal Result result_code = Result.Canceled;
        internal Intent result_data;
        internal readonly List<Action> pending_results = new List<Action>();

        public Intent Intent { get; internal set; }
        public bool HasWindowFocus => Host.Top == this && !Host.Dialogs.Exists(d => d.owner == this);
        public MenuInflater MenuInflater => new MenuInflater(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// Always passes a null bundle because this stub never saves or restores instance state,
        /// while on a device a recreated activity gets the bundle its earlier instance saved.
        /// </summary>
        internal void PerformCreate() { state = State.Created; OnCreate(null); }
        internal void PerformStart() { state = State.Started; OnStart(); }
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() { state = State.Resumed; OnResume(); }
        internal void PerformPause() { state = State.Paused; OnPause(); }
        internal void PerformStop() { state = State.Stopped; OnStop(); }
        internal void PerformDestroy() => state = State.Destroyed;
        internal void PerformActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);

        public void SetContentView(int layoutResID) => content = LayoutInflater.Inflate(this, Host.ResourceXml("Layout", layoutResID));

        public View FindViewById(int id) => content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal View FindViewByName(string str_name) => content?.FindViewByName(str_name);

        public void RunOnUiThread(Action action) => Host.RunOrPost(action);

        public override void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode);

        public void SetResult(Result resultCode, Intent data)
        {
            result_code = resultCode;
            result_data = data;
        }

        public void Finish() => Host.Post(() => Host.Finish(this));
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
    }

    /// <summary>
    /// Holds only Sticky, unlike Android's StartCommandResult, which also has NotSticky,
    /// RedeliverIntent and StickyCompatibility.
    /// </summary>
    public enum StartCommandResult { Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { }

    /// <summary>A window over an activity; the host keeps the ones showing.</summary>
    public class Dialog
    {
        internal readonly Activity owner;
        internal string str_title = "", str_message = "";
        internal bool boo_cancelable = true;
        internal readonly List<(string, EventHandler<DialogClickEventArgs>, int)> buttons = new List<(string, EventHandler<DialogClickEventArgs>, int)>();

        protected Dialog(Context context) { owner = context as Activity; }

        public void Show() => Host.RunOrPost(() =>
        {
            if (!Host.Dialogs.Contains(this) && (owner == null || Host.Stack.Contains(owner))) Host.Dialogs.Add(this);
        });

        public void Dismiss() => Host.RunOrPost(() => Host.Dialogs.Remove(this));
    }

    public class ProgressDialog : Dialog
    {
        ProgressDialog(Context context) : base(context) { boo_cancelable = false; }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context) { str_title = title, str_message = message };
            dialog.Show();
            return dialog;
        }
    }

    public class Notification
    {
        internal string str_title, str_text;
        internal int int_number, int_small_icon;
        internal bool boo_auto_cancel;
        internal PendingIntent pin_content;
    }

    public class NotificationManager
    {
        /// <summary>Posts the notification; one with the same id replaces the earlier one.</summary>
        public void Notify(int id, Notification notification)
        {
            Host.Notifications[id] = notification;
            // Besides keeping the notification by id as Android does, this stub writes a line for
            // Host.Screen, and it writes that line again on every replacement.
            Host.Posted.Enqueue(id + " " + notification.str_title + ": " + notification.str_text + " (opens " + notification.pin_content?.intent?.Component?.Name + ")");
        }
    }

    public class PendingIntent
    {
        internal Intent intent;
    }

    [Flags]
    public enum PendingIntentFlags { CancelCurrent = 0x10000000 }
}

namespace Android.OS
{
    /// <summary>
    /// Has no members in this stub, unlike Android's Bundle, which stores keyed values.
    /// </summary>
    public class Bundle { }

    public interface IBinder { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.ReturnValue | AttributeTargets.Parameter)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Names the app's Resource class, which the platform reads resource ids from.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Java.Lang
{
    public sealed class Class
    {
        internal System.Type type;
        public static Class FromType(System.Type type) => new Class { type = type };
    }
}

namespace Java.IO
{
    public class File
    {
        readonly string str_path;
        internal File(string path) { str_path = path; }
        public string AbsolutePath => System.IO.Path.GetFullPath(str_path);
    }
}
