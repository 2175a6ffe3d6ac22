/*
 * Feeds a list of Activities rows to a list view, one plain TextView per row, showing the name and
 * the start date. The adapter keeps the list it was given and reads it on every call to Count and
 * to each row. GetItemId returns each row's Id, so a click handler can get the activity id from
 * the clicked row.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Mobile.Droid.Classes
{
    /// <summary>
    /// Shows each activity as its name and start date.
    /// </summary>
    public class ActivitiesAdapter : BaseAdapter<Activities>
    {
        #region Variables
        Context ctx_context;
        List<Activities> lis_activities;
        #endregion

        public ActivitiesAdapter(Context context, List<Activities> lis_items)
        {
            ctx_context = context;
            lis_activities = lis_items;
        }

        #region Methods
        public override Activities this[int position] => lis_activities[position];

        public override int Count => lis_activities.Count;

        public override long GetItemId(int position) => lis_activities[position].Id;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled view is reused only when it is a TextView; otherwise a new one is made
            // with the stored context.
            TextView tvie_row = convertView as TextView ?? new TextView(ctx_context);
            tvie_row.Text = lis_activities[position].Name + " - " + lis_activities[position].Date_Time;
            return tvie_row;
        }
        #endregion
    }
}
