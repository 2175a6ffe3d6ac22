/*
 * Downloads the current ministry's areas, activity types, members and photos and stores them on
 * the device. The ministry code arrives as the "code" extra. It selects which local members and
 * photos are cleared and which config key holds the member count. The update runs on a worker
 * thread behind a progress dialog, and all four downloads finish before the main database is
 * touched. Then members are cleared and saved again, config values are updated and photos are
 * replaced in the separate photo database, with results and errors shown on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Mobile.Droid.Classes;

namespace Mobile.Droid
{
    /// <summary>
    /// Reached after login: downloads the areas, activity types, members and photos of the user's
    /// area from the ministry's online database and replaces that ministry's local members.
    /// </summary>
    [Activity(Label = "MembersUpdateArea", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MembersUpdateArea : Android.Support.V7.App.AppCompatActivity
    {
        #region Variables
        private TextView tvie_ministry;
        private TextView tvie_last_update;
        private TextView tvie_update_result;
        private Button but_update;
        private ProgressDialog pdia_dialog;
        /// <summary>
        /// The ministry code from the intent; it is null if the extra is absent, and MemberCountKey
        /// maps null to its default key.
        /// </summary>
        private string str_code;
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_members_update);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = "Update Members";
            SetSupportActionBar(toolbar);
            toolbar.SetTitleTextColor(Android.Graphics.Color.White);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            tvie_ministry = FindViewById<TextView>(Resource.Id.tvie_ministry);
            tvie_last_update = FindViewById<TextView>(Resource.Id.tvie_last_update);
            tvie_update_result = FindViewById<TextView>(Resource.Id.tvie_update_result);
            but_update = FindViewById<Button>(Resource.Id.but_update);

            str_code = Intent.GetStringExtra("code");
            tvie_ministry.Text = str_code + " - " + Intent.GetStringExtra("url");
            ShowLastUpdate();

            but_update.Click += But_update_Click;
        }

        #region Methods
        void ShowLastUpdate()
        {
            LDBAccess.ldacc_database.OpenConnection();
            string str_last_update = LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_MEM_LIST);
            string str_count = LDBAccess.ldacc_database.GetConfig(MemberCountKey(str_code));
            LDBAccess.ldacc_database.CloseConnection();
            // The last-update time is one shared key, but the count is kept per ministry. So the
            // text can show a time with "0 members" for a ministry that was never updated.
            tvie_last_update.Text = string.IsNullOrEmpty(str_last_update) ? "Never updated." : "Last update: " + str_last_update + " (" + (string.IsNullOrEmpty(str_count) ? "0" : str_count) + " members)";
        }

        /// <summary>
        /// The Config key that holds the member count of the ministry.
        /// </summary>
        static string MemberCountKey(string str_ministry_code)
        {
            // Any code other than the four listed, null included, falls back to STR_MEM_CFC_NO;
            // for example, "YFC" maps to STR_MEM_YFC_NO.
            switch (str_ministry_code)
            {
                case "HOLD": return GlobalVariables.STR_MEM_HOLD_NO;
                case "SFC": return GlobalVariables.STR_MEM_SFC_NO;
                case "YFC": return GlobalVariables.STR_MEM_YFC_NO;
                case "KFC": return GlobalVariables.STR_MEM_KFC_NO;
                default: return GlobalVariables.STR_MEM_CFC_NO;
            }
        }

        private void But_update_Click(object sender, EventArgs e)
        {
            // An indeterminate progress dialog, shown before the worker starts and dismissed at
            // its end.
            pdia_dialog = ProgressDialog.Show(this, "Updating members", "Downloading members, please wait...", true);
            // The downloads run off the UI thread; every view change inside them goes through
            // RunOnUiThread.
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    // All four lists are fetched before any local write, so an exception during
                    // the downloads leaves the local data as it was.
                    List<Dictionary<string, object>> lis_areas = OGDAccess.ogddacc_access.GetAreas();
                    List<Dictionary<string, object>> lis_types = OGDAccess.ogddacc_access.GetActivityTypes();
                    List<Dictionary<string, object>> lis_members = OGDAccess.ogddacc_access.GetMembers();
                    List<Dictionary<string, object>> lis_photos = OGDAccess.ogddacc_access.GetPhotos();

                    LDBAccess.ldacc_database.OpenConnection();
                    // Clearing this ministry's members before SaveMember makes the download
                    // replace them rather than add to them.
                    LDBAccess.ldacc_database.ClearMembers(str_code);
                    LDBAccess.ldacc_database.SaveArea(lis_areas);
                    LDBAccess.ldacc_database.SaveActivityType(lis_types);
                    LDBAccess.ldacc_database.SaveMember(lis_members);
                    // Stores the downloaded count; for example, 350 members saves "350" under this
                    // ministry's key, which ShowLastUpdate reads back.
                    LDBAccess.ldacc_database.SaveConfig(MemberCountKey(str_code), lis_members.Count.ToString());
                    // DateTime.Now.ToString() uses the current culture's format, and this text is
                    // shown as the last update.
                    LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_MEM_LIST, DateTime.Now.ToString());
                    LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_IS_FIRST_LOGIN, "0");
                    LDBAccess.ldacc_database.CloseConnection();

                    // Photos live in their own database with their own connection; they are
                    // cleared for the same code and then refilled.
                    LDBAccess.ldacc_photos.OpenConnection();
                    LDBAccess.ldacc_photos.ClearMembers(str_code);
                    LDBAccess.ldacc_photos.SavePhoto(lis_photos);
                    LDBAccess.ldacc_photos.CloseConnection();

                    RunOnUiThread(() =>
                    {
                        // These counts come from the downloaded lists, not from reading the
                        // database back.
                        tvie_update_result.Text = lis_areas.Count + " areas, " + lis_types.Count + " activity types, " + lis_members.Count + " members and " + lis_photos.Count + " photos saved.";
                        ShowLastUpdate();
                    });
                }
                catch (ArgumentException aexc_exception)
                {
                    // An ArgumentException from any step is shown on the UI thread with code 12,
                    // padded to "000012" after the prefix.
                    RunOnUiThread(() => GlobalFunctions.MessageBox("Error", GlobalVariables.STR_EXCEPTION_PREFIX_ANDROID + 12.ToString("D6") + ": " + aexc_exception.Message, this));
                }
                // Runs after a success or a caught error, closing the dialog in both cases.
                pdia_dialog.Dismiss();
            })).Start();
        }
        #endregion

        #region Menu
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            // Returns true for every item; only the Up arrow acts.
            return true;
        }
        #endregion
    }
}
