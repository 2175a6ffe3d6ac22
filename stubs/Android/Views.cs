// Stand-in for Android.Views and Android.Views.InputMethods (not the real platform): views that hold
// their state and raise their events, the options menu, and the inflater that builds a screen from
// the app's own layout and menu files, resolving @+id/name through the app's Resource.Id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Gone = 8 }

    public class View
    {
        public View(Context context) { Context = context; }

        internal Context Context { get; }
        internal int Id { get; set; }
        public ViewStates Visibility { get; set; } = ViewStates.Visible;
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1;
        /// <summary>
        /// Always null here. On a device, an attached view gives the token of its window.
        /// </summary>
        public IBinder WindowToken => null;
        internal ViewGroup Parent { get; set; }
        /// <summary>The id's name in the layout file, for the screen print.</summary>
        internal string IdName { get; set; }

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        internal virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        internal bool RequestFocus()
        {
            if (Context is Activity act && act.focused != this)
            {
                View old = act.focused;
                act.focused = this;
                old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            // Always reports success and never checks whether the view can take focus. On Android,
            // the result tells whether focus was actually taken.
            return true;
        }

        internal virtual View FindViewById(int id) => Id == id && id != 0 ? this : null;
        internal virtual View FindViewByName(string name) => IdName == name ? this : null;
        internal virtual string Describe() => "";
    }

    public class ViewGroup : View
    {
        internal readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal void AddView(View child)
        {
            child.Parent = this;
            children.Add(child);
        }

        internal override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        internal override View FindViewByName(string name) => base.FindViewByName(name) ?? children.Select(c => c.FindViewByName(name)).FirstOrDefault(v => v != null);
    }

    public class MotionEvent { }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IMenu { }

    class Menu : IMenu
    {
        internal readonly List<MenuItem> items = new List<MenuItem>();
    }

    class MenuItem : IMenuItem
    {
        internal readonly string str_name, str_title;
        public MenuItem(int id, string name, string title) { ItemId = id; str_name = name; str_title = title; }
        public int ItemId { get; }
    }

    public class MenuInflater
    {
        internal MenuInflater(Context context) { }

        /// <summary>Adds the items of the app's Resources/menu file.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (XElement item in Host.ResourceXml("Menu", menuRes).Elements("item"))
            {
                string str_name = LayoutInflater.IdName(item);
                ((Menu)menu).items.Add(new MenuItem(Host.ResourceId("Id", str_name), str_name, (string)item.Attribute(LayoutInflater.android + "title")));
            }
        }
    }

    /// <summary>Builds views from a layout file: element names are widget class names.</summary>
    static class LayoutInflater
    {
        internal static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal static string IdName(XElement e) => ((string)e.Attribute(android + "id"))?.Replace("@+id/", "").Replace("@id/", "");

        internal static View Inflate(Context context, XElement e)
        {
            string str_name = e.Name.LocalName;
            Type type = str_name.Contains('.')
                ? typeof(View).Assembly.GetType(string.Join(".", str_name.Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1))))
                : typeof(View).Assembly.GetType("Android.Widget." + str_name) ?? typeof(View).Assembly.GetType("Android.Views." + str_name);
            View view = (View)Activator.CreateInstance(type ?? throw new ArgumentException("Unknown view " + str_name), context);
            view.IdName = IdName(e);
            if (view.IdName != null) view.Id = Host.ResourceId("Id", view.IdName);
            if (e.Attribute(android + "visibility") != null)
                view.Visibility = Enum.Parse<ViewStates>((string)e.Attribute(android + "visibility"), true);
            if (view is Android.Widget.TextView text && e.Attribute(android + "text") != null) text.Text = (string)e.Attribute(android + "text");
            if (view is Android.Widget.ImageView image && e.Attribute(android + "src") != null)
                image.SetImageResource(Host.ResourceId("Drawable", ((string)e.Attribute(android + "src")).Replace("@drawable/", "")));
            foreach (XElement child in e.Elements())
                ((ViewGroup)view).AddView(Inflate(context, child));
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager
    {
        /// <summary>There is no soft keyboard on the stand-in, so there is nothing to hide.</summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, int flags) => true;
    }
}
