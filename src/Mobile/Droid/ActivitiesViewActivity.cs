/*
 * Displays one stored activity, chosen by the shared GlobalVariables.int_activity_id, and acts on
 * it. OnCreate loads the activity dictionary once and fills the detail views. OnResume recounts
 * the attendees each time the screen comes back, so the pax figure includes any captures made
 * meanwhile. The capture button forwards the activity's three attendance flags as string extras,
 * and the upload button goes through the login screen for a result. The menu's delete item removes
 * the activity after confirmation and then closes the screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Mobile.Droid.Classes;

namespace Mobile.Droid
{
    /// <summary>
    /// Shows the activity chosen in the list (GlobalVariables.int_activity_id) with its head count,
    /// and opens attendance capture and upload from it.
    /// </summary>
    [Activity(Label = "ActivitiesViewActivity", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivitiesViewActivity : Android.Support.V7.App.AppCompatActivity
    {
        #region Variables
        private TextView tvie_total_pax;
        /// <summary>
        /// Loaded once in OnCreate and read again by the capture and delete handlers, so they see
        /// the values as they were when the screen opened.
        /// </summary>
        private Dictionary<string, object> dic_activity;
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_activities_view);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = "Activity";
            SetSupportActionBar(toolbar);
            toolbar.SetTitleTextColor(Android.Graphics.Color.White);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            tvie_total_pax = FindViewById<TextView>(Resource.Id.tvie_total_pax);

            LDBAccess.ldacc_database.OpenConnection();
            // The id comes from shared global state, not from the intent, so it must be set before
            // this screen starts.
            dic_activity = LDBAccess.ldacc_database.GetActivity(GlobalVariables.int_activity_id);
            LDBAccess.ldacc_database.CloseConnection();

            FindViewById<TextView>(Resource.Id.tvie_activity_name).Text = dic_activity["Name"].ToString();
            // Both stored dates are converted and joined with " - ", each shown as the abbreviated
            // month, a two-digit day and the year.
            FindViewById<TextView>(Resource.Id.tvie_activity_dates).Text = Convert.ToDateTime(dic_activity["DateStart"]).ToString("MMM dd, yyyy") + " - " + Convert.ToDateTime(dic_activity["DateEnd"]).ToString("MMM dd, yyyy");
            FindViewById<TextView>(Resource.Id.tvie_venue).Text = "Venue: " + dic_activity["Venue"];
            FindViewById<TextView>(Resource.Id.tvie_activity_type).Text = "Type: " + dic_activity["ActivityType"];
            FindViewById<TextView>(Resource.Id.tvie_area).Text = "Area: " + dic_activity["AreaName"];
            FindViewById<TextView>(Resource.Id.tvie_notes).Text = "Notes: " + dic_activity["Notes"];

            FindViewById<Button>(Resource.Id.but_capture).Click += But_capture_Click;
            FindViewById<Button>(Resource.Id.but_upload).Click += But_upload_Click;
        }

        #region Methods
        private void But_capture_Click(object sender, EventArgs e)
        {
            Intent int_capture = new Intent(this, typeof(ActivitiesViewCaptureAttendanceSearch));
            // The flags are passed as the stored values' strings, such as "1" or "0" as the add
            // screen saves them, not as booleans.
            int_capture.PutExtra("hasMultipleAttendance", dic_activity["HasMultipleAttendance"].ToString());
            int_capture.PutExtra("isForKnownData", dic_activity["IsForKnownDataOnly"].ToString());
            int_capture.PutExtra("isForRegistered", dic_activity["IsForRegisteredOnly"].ToString());
            StartActivity(int_capture);
        }

        /// <summary>
        /// Uploading needs a login first; MainActivity passes the result on to the upload screen.
        /// </summary>
        private void But_upload_Click(object sender, EventArgs e)
        {
            Intent int_login = new Intent(this, typeof(MainActivity));
            int_login.PutExtra("isActivityUpload", true);
            // Request code 3 is never checked on return; OnActivityResult treats every result the
            // same way.
            StartActivityForResult(int_login, 3);
        }

        private void ConfirmDelete()
        {
            new Android.Support.V7.App.AlertDialog.Builder(this)
                .SetTitle("Delete activity")
                .SetMessage("Are you sure you want to delete '" + dic_activity["Name"] + "'?")
                .SetIcon(Android.Resource.Drawable.IcDialogAlert)
                .SetPositiveButton("Yes, delete", (s, args) =>
                {
                    LDBAccess.ldacc_database.OpenConnection();
                    // Removes the activity by the same shared id that this screen loaded.
                    LDBAccess.ldacc_database.RemoveActivity(GlobalVariables.int_activity_id);
                    LDBAccess.ldacc_database.CloseConnection();
                    // Finishing right after removal closes the screen that showed the activity.
                    Finish();
                })
                .SetNegativeButton("No", (s, args) => { })
                .Show();
        }
        #endregion

        #region Menu
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.activities_view_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.item_delete_event:
                    // Only asks for confirmation; nothing is removed unless the user picks "Yes,
                    // delete".
                    ConfirmDelete();
                    break;
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }
            // Returns true for every item, including ids not listed above.
            return true;
        }
        #endregion

        #region Managing Activity Lifecycle
        protected override void OnResume()
        {
            // OnResume also runs after OnCreate, so the count is filled on first display and
            // refreshed on every return to this screen.
            base.OnResume();
            LDBAccess.ldacc_database.OpenConnection();
            // N0 groups digits by the current culture, so 1234 shows as "Pax: 1,234" where commas
            // separate thousands.
            tvie_total_pax.Text = "Pax: " + LDBAccess.ldacc_database.GetAttendeesCount(GlobalVariables.int_activity_id, null, true).ToString("N0");
            LDBAccess.ldacc_database.CloseConnection();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A message appears only for a cancelled result that carries data; a success or a
            // cancel without data does nothing here.
            GlobalFunctions.MessageBoxOnCanceled(resultCode, data, this);
        }
        #endregion
    }
}
