// Stand-in for Android.Widget, Android.Text and Android.Graphics (not the real platform): widgets that
// hold their state and raise their events as on a device, adapters, toasts and bitmaps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string str_text = "";

        public TextView(Context context) : base(context) { }

        /// <summary>Setting the text raises TextChanged, as a TextWatcher sees it.</summary>
        public string Text
        {
            get => str_text;
            set
            {
                str_text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(str_text));
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Does nothing here. Android changes the color of the text.
        /// </summary>
        public void SetTextColor(Color color) { }

        internal override string Describe() => "\"" + Text.Replace("\n", "\\n") + "\"";
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        bool boo_checked;

        public CompoundButton(Context context) : base(context) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A change raises CheckedChange, also when the code sets it.</summary>
        public bool Checked
        {
            get => boo_checked;
            set
            {
                if (boo_checked == value) return;
                boo_checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle() => Checked = !Checked;

        internal override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        internal override string Describe() => base.Describe() + (Checked ? " [on]" : " [off]");
    }

    public class ImageView : View
    {
        string str_image = "none";

        public ImageView(Context context) : base(context) { }

        public void SetImageResource(int resId) => str_image = resId == 0 ? "none" : "@drawable/" + Host.ResourceName("Drawable", resId);
        public void SetImageBitmap(Bitmap bm) => str_image = bm == null ? "none" : "bitmap of " + bm.int_bytes + " bytes";

        internal override string Describe() => "image=" + str_image;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    /// <summary>Shows one child, a page, at a time.</summary>
    public class ViewFlipper : ViewGroup
    {
        int int_displayed;

        public ViewFlipper(Context context) : base(context) { }

        int DisplayedChild
        {
            get => int_displayed;
            set => int_displayed = children.Count == 0 ? 0 : (value % children.Count + children.Count) % children.Count;
        }

        internal View CurrentView => children.ElementAtOrDefault(int_displayed);
        public void ShowNext() => DisplayedChild = int_displayed + 1;
        public void ShowPrevious() => DisplayedChild = int_displayed - 1;

        internal override string Describe() => "page " + (int_displayed + 1) + " of " + children.Count;
    }

    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter ada_adapter;
        /// <summary>The row count last notified by the adapter; the list shows this many rows.</summary>
        internal int Count { get; private set; }

        protected AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            internal ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            internal ItemSelectedEventArgs(int position) : base(position) { }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get => ada_adapter;
            set
            {
                if (ada_adapter != null) ada_adapter.Changed -= DataSetChanged;
                ada_adapter = value;
                if (value != null) value.Changed += DataSetChanged;
                Count = value?.Count ?? 0;
                OnAdapterSet();
            }
        }

        void DataSetChanged() => Count = ada_adapter.Count;

        internal virtual void OnAdapterSet() { }

        internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));

        /// <summary>A row as the adapter renders it.</summary>
        internal string RowText(int position) => Text(ada_adapter.GetView(position, null, this));

        static string Text(View view) => view is TextView t ? t.Text
            : view is ViewGroup g ? string.Join(" | ", g.children.Select(Text).Where(s => s != "")) : "";
    }

    public class AbsListView : AdapterView
    {
        /// <summary>How many rows fit on the stand-in's screen.</summary>
        internal const int INT_VISIBLE_ROWS = 10;

        public AbsListView(Context context) : base(context) { }

        public class ScrollEventArgs : EventArgs
        {
            internal ScrollEventArgs(int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount;
            }
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }

        public event EventHandler<ScrollEventArgs> Scroll;

        /// <summary>Scrolls so the last row shows at the bottom of the screen.</summary>
        internal void ScrollToEnd()
        {
            int int_visible = Math.Min(Count, INT_VISIBLE_ROWS);
            Scroll?.Invoke(this, new ScrollEventArgs(Count - int_visible, int_visible, Count));
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }

    public class Spinner : AdapterView
    {
        int int_notified = -1;

        public Spinner(Context context) : base(context) { }

        public int SelectedItemPosition { get; private set; } = -1;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// -1 clears the selected position, as on a device, where the spinner still shows its
        /// earlier row; any other position outside the list leaves the selection as it is.
        /// </summary>
        public void SetSelection(int position)
        {
            if (position < -1 || position >= Count) return;
            SelectedItemPosition = position;
            NotifyLater();
        }

        /// <summary>A filled adapter selects its first row; ItemSelected follows on layout.</summary>
        internal override void OnAdapterSet()
        {
            SelectedItemPosition = Count > 0 ? 0 : -1;
            int_notified = -1;
            NotifyLater();
        }

        void NotifyLater() => Host.Post(() =>
        {
            if (SelectedItemPosition < 0 || SelectedItemPosition == int_notified) return;
            int_notified = SelectedItemPosition;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(int_notified));
        });

        internal override string Describe() => SelectedItemPosition < 0 ? "(nothing selected)"
            : "selected " + SelectedItemPosition + ": " + RowText(SelectedItemPosition) + " (of " + Count + ")";
    }

    public abstract class BaseAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context ctx_context;
        readonly IList lis_objects;

        /// <summary>
        /// The row layout id is ignored. Each row is a plain TextView with the item's ToString
        /// text, where Android inflates the given layout.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            ctx_context = context;
            lis_objects = objects;
        }

        /// <summary>
        /// Ignored here. Android uses this layout for the rows of the drop-down list.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        public override int Count => lis_objects.Count;
        public override long GetItemId(int position) => position;
        /// <summary>
        /// A new view is built on every call and convertView is never reused. Android's
        /// ArrayAdapter recycles convertView.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(ctx_context) { Text = lis_objects[position]?.ToString() };
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, (IList)objects) { }
    }

    public enum ToastLength { Short = 0 }

    public class Toast
    {
        string str_text;

        /// <summary>
        /// The context and the duration are ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { str_text = text };

        /// <summary>
        /// Nothing is drawn. The text goes into the Host.Toasts queue instead of appearing on the
        /// screen for a while.
        /// </summary>
        public void Show() => Host.Toasts.Enqueue(str_text);
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text) { Text = text; }
        public IEnumerable<char> Text { get; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int int_argb;
        Color(int argb) { int_argb = argb; }
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
    }

    public class Bitmap
    {
        internal int int_bytes;
    }

    public static class BitmapFactory
    {
        static readonly byte[] ABY_PNG = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        static readonly byte[] ABY_JPEG = { 0xFF, 0xD8, 0xFF };

        /// <summary>A bitmap for PNG or JPEG bytes, null for anything else.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var seg = new ArraySegment<byte>(data, offset, length);
            // Only the leading bytes are compared, so cut-off or damaged data still gives a
            // bitmap. Android's BitmapFactory decodes the image and returns null when decoding
            // fails. Other formats that Android reads give null here.
            bool boo_image = seg.Take(8).SequenceEqual(ABY_PNG) || seg.Take(3).SequenceEqual(ABY_JPEG);
            return boo_image ? new Bitmap { int_bytes = length } : null;
        }
    }
}
