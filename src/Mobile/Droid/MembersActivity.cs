/*
 * Searches the members stored on the device and shows the matches. LoadMemberList runs on every
 * change to the search box and on each resume. It reads the matching rows, their total count and
 * the last-update time over one connection, then replaces the list adapter and both status lines.
 * The menu's update item opens the login screen for a result; a cancel message from it is shown,
 * and the list reloads when this screen resumes.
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
    /// Searches the members saved on the device, and opens the login to update them.
    /// </summary>
    [Activity(Label = "MembersActivity", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MembersActivity : Android.Support.V7.App.AppCompatActivity
    {
        #region Variables
        /// <summary>
        /// Caps the rows fetched for each search. With 250 matches, the list shows 100 while the
        /// count line reads "250 member(s) found".
        /// </summary>
        const int INT_LIST_LIMIT = 100;

        private EditText etex_search_members;
        private TextView tvie_members_count;
        private TextView tvie_last_update;
        private ListView lvie_members_list;
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_members);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = "Members";
            SetSupportActionBar(toolbar);
            toolbar.SetTitleTextColor(Android.Graphics.Color.White);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            etex_search_members = FindViewById<EditText>(Resource.Id.etex_search_members);
            tvie_members_count = FindViewById<TextView>(Resource.Id.tvie_members_count);
            tvie_last_update = FindViewById<TextView>(Resource.Id.tvie_last_update);
            lvie_members_list = FindViewById<ListView>(Resource.Id.lvie_members_list);

            // Fires on each edit, so every typed or deleted character runs the query again.
            etex_search_members.TextChanged += delegate { LoadMemberList(); };
        }

        #region Methods
        /// <summary>
        /// Lists the first INT_LIST_LIMIT members that match the search; the count covers them all.
        /// </summary>
        void LoadMemberList()
        {
            string str_search = etex_search_members.Text;
            List<string> lis_rows = new List<string>();

            LDBAccess.ldacc_database.OpenConnection();
            // The search text is passed exactly as typed, without trimming.
            foreach (Dictionary<string, object> dic_row in LDBAccess.ldacc_database.GetMembers(str_search, "", "", "", INT_LIST_LIMIT, 0))
            {
                // Each row is formatted as "LastName, FirstName - AreaName (MemberID)", built from
                // the row's fields.
                lis_rows.Add(dic_row["LastName"] + ", " + dic_row["FirstName"] + " - " + dic_row["AreaName"] + " (" + dic_row["MemberID"] + ")");
            }
            // Counted separately from the capped list, inside the same open connection.
            int int_count = LDBAccess.ldacc_database.GetMembersCount(str_search);
            string str_last_update = LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_MEM_LIST);
            LDBAccess.ldacc_database.CloseConnection();

            // A new adapter replaces the old one on each call, so the list holds only the latest
            // search.
            lvie_members_list.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, lis_rows);
            tvie_members_count.Text = int_count.ToString("N0") + " member(s) found";
            // An empty or missing config value shows "never".
            tvie_last_update.Text = "Last update: " + (string.IsNullOrEmpty(str_last_update) ? "never" : str_last_update);
        }
        #endregion

        #region Menu
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.members_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.item_update_members:
                    // After login MainActivity opens MembersUpdateArea, and the list reloads on return.
                    StartActivityForResult(new Intent(this, typeof(MainActivity)), 1);
                    break;
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }
            // Returns true for every item, handled or not.
            return true;
        }
        #endregion

        #region Managing Activity Lifecycle
        protected override void OnResume()
        {
            base.OnResume();
            // Runs on first display and on return from the login and update screens, so newly
            // downloaded members appear.
            LoadMemberList();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Shows the message only when login was cancelled with data.
            GlobalFunctions.MessageBoxOnCanceled(resultCode, data, this);
        }
        #endregion
    }
}
