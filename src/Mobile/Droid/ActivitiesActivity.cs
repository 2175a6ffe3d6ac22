/*
 * Shows the locally stored activities in a list and routes the user onward from it. Each load
 * opens the local database, turns every row into an Activities item, closes the database and
 * installs a new adapter. It runs in OnCreate and again in OnResume, so returning from another
 * screen refreshes the list. Tapping a row stores its Id in GlobalVariables.int_activity_id before
 * opening ActivitiesViewActivity. The menu either opens the add screen or starts MainActivity for
 * a download whose result goes to GlobalFunctions.MessageBoxOnCanceled.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Mobile;
using Mobile.Droid.Classes;
using System;
using System.Collections.Generic;


namespace Mobile.Droid
{
    [Activity(Label = "ActivitiesActivity", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivitiesActivity : Android.Support.V7.App.AppCompatActivity
    {
        #region Variables

        /// <summary>
        /// Rebuilt on each load; its indexes match the adapter's positions, which the item click
        /// handler relies on.
        /// </summary>
        private List<Activities> lis_activity_container;
        private ListView lvie_activity_list;
        private TextView tvie_status;

        #endregion

        #region Messages

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_activities);

            //TOOL BAR
            var toolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = "Activities";

            SetSupportActionBar(toolbar);

            toolbar.SetTitleTextColor(Android.Graphics.Color.White);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            lvie_activity_list = FindViewById<ListView>(Resource.Id.lvie_activities_list);
            tvie_status = FindViewById<TextView>(Resource.Id.tvie_no_activities);

            tvie_status.SetTextColor(Android.Graphics.Color.Gray);

            // OnResume also runs after OnCreate, so the list is loaded twice when the screen first
            // opens.
            LoadActivityList();

            lvie_activity_list.ItemClick += Lvie_data_ItemClick;
        }



        #endregion





        #region Methods

        private void LoadActivityList()
        {
            lis_activity_container = new List<Activities>();

            LDBAccess.ldacc_database.OpenConnection();

            List<Dictionary<string, Object>> lis_activity_dictionaries = LDBAccess.ldacc_database.GetActivities();

            foreach (var item in lis_activity_dictionaries)
            {
                // Rows with a missing or bad field are logged and skipped, so the list can be
                // shorter than the query result.
                try
                {
                    Activities activity = new Activities()
                    {
                        Id = Convert.ToInt32(item["ID"]),
                        Date_Time = Convert.ToDateTime(item["DateStart"]).ToString("MMM dd, yyyy"),
                        No_of_Attendee = 0,
                        Name = item["Name"].ToString()

                    };
                    lis_activity_container.Add(activity);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("LoadActivityList(): " + ex.Message);
                }
            }
            LDBAccess.ldacc_database.CloseConnection();

            var activityAdapter = new ActivitiesAdapter(this, lis_activity_container);
            lvie_activity_list.Adapter = activityAdapter;

            // The empty message is based on the rows listed, so it also shows when every row fails
            // to convert.
            if (lis_activity_container.Count == 0)
            {
                tvie_status.Visibility = ViewStates.Visible;
            }
            else
            {
                tvie_status.Visibility = ViewStates.Gone;
            }
        }

        private void Lvie_data_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes the same list the current adapter was built from, so the Id
            // matches the tapped row.
            GlobalVariables.int_activity_id = lis_activity_container[e.Position].Id;
            StartActivity(typeof(ActivitiesViewActivity));
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Finish();
        }
        #endregion

        #region Menu
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater inflater = this.MenuInflater;
            inflater.Inflate(Resource.Menu.events_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.item_add_event:
                    {
                        StartActivity(typeof(ActivitiesAddActivity));
                        break;
                    }
                // The up arrow enabled in OnCreate arrives as this id and is handled like the back
                // button.
                case Android.Resource.Id.Home:
                    {
                        OnBackPressed();
                        break;
                    }
                case Resource.Id.item_event_download:
                    {
                        var intent = new Intent(this, typeof(MainActivity));
                        // MainActivity gets isActivityDownload set to true; request code 2 is not
                        // checked when the result comes back.
                        intent.PutExtra("isActivityDownload", true);

                        // Start the new activity and get the result.
                        StartActivityForResult(intent, 2);
                        break;
                    }
            }
            // True is returned for every item, including ids not listed, so the base handler never
            // runs.
            return true;
        }

        #endregion
        #region Managing Activity Lifecycle

        protected override void OnResume()
        {
            base.OnResume();
            LoadActivityList();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        #endregion

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Every result, whatever its request code, is passed to this helper.
            GlobalFunctions.MessageBoxOnCanceled(resultCode, data, this);
        }
    }
}
