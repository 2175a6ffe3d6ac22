/*
 * Feeds the capture screen's member search result to a list view, one TextView per member, showing
 * only the name. It reads the list it was given on each call. GetItemId returns the row's Id
 * rather than its position, so a clicked row yields that member's id.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Mobile.Droid.Classes
{
    /// <summary>
    /// Shows each member of the search result by name.
    /// </summary>
    public class AttendanceAdapter : BaseAdapter<Attendance>
    {
        #region Variables
        Context ctx_context;
        List<Attendance> lis_attendance;
        #endregion

        public AttendanceAdapter(Context context, List<Attendance> lis_items)
        {
            ctx_context = context;
            lis_attendance = lis_items;
        }

        #region Methods
        public override Attendance this[int position] => lis_attendance[position];

        public override int Count => lis_attendance.Count;

        public override long GetItemId(int position) => lis_attendance[position].Id;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses the recycled row when it is a TextView; otherwise it builds a new one.
            TextView tvie_row = convertView as TextView ?? new TextView(ctx_context);
            tvie_row.Text = lis_attendance[position].Name;
            return tvie_row;
        }
        #endregion
    }
}
