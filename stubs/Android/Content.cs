// Stand-in for Android.Content, Android.Content.PM and Android.Net (not the real platform): only the
// members the app calls. The package name and version come from the app's AndroidManifest.xml.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.App;

namespace Android.Content
{
    public class Context
    {
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        public Java.IO.File FilesDir => new Java.IO.File(Host.FilesDir);
        public string PackageName => (string)Host.Manifest.Attribute("package");
        public Android.Content.PM.PackageManager PackageManager => new Android.Content.PM.PackageManager();

        public object GetSystemService(string name) =>
            name == NotificationService ? Host.NotificationManager
            : name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager()
            : (object)null;

        public virtual void StartActivity(Intent intent) => Host.StartActivity(null, intent, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public void StartService(Intent service) => Host.StartService(this, service);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        readonly Dictionary<string, object> dic_extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        internal Type Component { get; }
        internal string Action { get; }
        internal Android.Net.Uri Data { get; }
        internal ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { dic_extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { dic_extras[name] = value; return this; }

        public string GetStringExtra(string name) => dic_extras.TryGetValue(name, out object value) ? value as string : null;
        public bool GetBooleanExtra(string name, bool defaultValue) => dic_extras.TryGetValue(name, out object value) && value is bool b ? b : defaultValue;

        public override string ToString() => "Intent { act=" + Action + " dat=" + Data + " cmp=" + Component?.Name + " }";
    }

    [Flags]
    public enum ActivityFlags { ForwardResult = 0x2000000 }

    public class DialogClickEventArgs : EventArgs
    {
        /// <summary>
        /// The button code is dropped, so these args have no Which property, unlike Android's,
        /// which report the pressed button.
        /// </summary>
        internal DialogClickEventArgs(int which) { }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Landscape = 0, Portrait = 1 }

    [Flags]
    public enum PackageInfoFlags { }

    public class PackageManager
    {
        /// <summary>
        /// Both arguments are ignored and the version always comes from the app's own manifest,
        /// unlike Android, which throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            XElement manifest = Host.Manifest;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return new PackageInfo { VersionName = (string)manifest.Attribute(android + "versionName") };
        }
    }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string str_uri;
        Uri(string uri) { str_uri = uri; }

        /// <summary>
        /// A null string becomes an empty Uri, unlike Android, where Uri.Parse throws on null.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString ?? "");

        /// <summary>Null for text with no scheme, such as an empty string.</summary>
        internal string Scheme => System.Uri.TryCreate(str_uri, UriKind.Absolute, out System.Uri uri) ? uri.Scheme : null;

        public override string ToString() => str_uri;
    }
}
