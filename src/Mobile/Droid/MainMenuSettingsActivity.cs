/*
 * Settings screen that shows three boolean flags from local config as switches and saves each
 * change at once. It also shows the version details stored by the login screen's update check, and
 * its store button opens the saved update URL. The toolbar's up arrow acts like the back key.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Views;
using Mobile.Droid.Classes;
using Android.Content;
using BusinessLogic;

namespace Mobile.Droid
{
    [Activity(Label = "MainMenuSettingsActivity", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainMenuSettingsActivity : AppCompatActivity
    {
        private Android.Support.V7.Widget.Toolbar too_main_menu_settings;
        private SwitchCompat swi_vibrate;
        private SwitchCompat swi_sound;
        private SwitchCompat swi_upload_unknownid;
        private Button but_goto_playstore;
        private TextView tvie_update_title;
        private TextView tvie_update_message;
        /// <summary>
        /// Update link read from config in GetSettingsValue; it stays empty if that read is skipped
        /// or nothing was saved.
        /// </summary>
        private string str_url = "";
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main_menu_settings);
            too_main_menu_settings = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.too_main_menu_settings);
            too_main_menu_settings.Title = "Settings";
            SetSupportActionBar(too_main_menu_settings);
            too_main_menu_settings.SetTitleTextColor(Color.White);
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            swi_vibrate = FindViewById<SwitchCompat>(Resource.Id.swi_vibrate);
            swi_sound = FindViewById<SwitchCompat>(Resource.Id.swi_sound);
            swi_upload_unknownid = FindViewById<SwitchCompat>(Resource.Id.swi_upload_unknownid);
            but_goto_playstore = FindViewById<Button>(Resource.Id.but_goto_playstore);
            tvie_update_message = FindViewById<TextView>(Resource.Id.tvie_update_message);
            tvie_update_title = FindViewById<TextView>(Resource.Id.tvie_update_title);

            GetSettingsValue();

            // Handlers are attached after GetSettingsValue sets the switches, so loading the
            // stored values does not write them straight back.
            swi_vibrate.CheckedChange += Swi_vibrate_CheckedChange;
            swi_sound.CheckedChange += Swi_sound_CheckedChange;
            swi_upload_unknownid.CheckedChange += Swi_upload_unknownid_CheckedChange;

            but_goto_playstore.Click += But_goto_playstore_Click;
        }

        /// <summary>
        /// Opens the saved URL with the default viewer; if parsing or launching throws, the user is
        /// asked to search the store by hand.
        /// </summary>
        private void But_goto_playstore_Click(object sender, EventArgs e)
        {
			try {
				Android.Net.Uri playstore_uri = Android.Net.Uri.Parse(str_url);
				Intent int_playstore = new Intent(Intent.ActionView, playstore_uri);
				StartActivity (int_playstore);
			} 
			catch
			{
				GlobalFunctions.MessageBox ("Invalid URL", "Please manually go to the Playstore and search for ACSv2 for updates.", this); 
			}
        }

        void Swi_upload_unknownid_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ToggleSettings(GlobalVariables.STR_SETTINGS_UPLOAD, e.IsChecked);
        }

        private void Swi_sound_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ToggleSettings(GlobalVariables.STR_SETTINGS_SOUND, e.IsChecked);
        }

        private void Swi_vibrate_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ToggleSettings(GlobalVariables.STR_SETTINGS_VIBRATE, e.IsChecked);
        }

        /// <summary>
        /// Opens and closes the connection for each toggle. bool.ToString writes "True" or "False",
        /// which Convert.ToBoolean reads back regardless of case.
        /// </summary>
        void ToggleSettings(string str_keyname, bool boo_value)
        {
            LDBAccess.ldacc_database.OpenConnection();
            LDBAccess.ldacc_database.SaveConfig(str_keyname, boo_value.ToString());
            LDBAccess.ldacc_database.CloseConnection();
        }
        /// <summary>
        /// Reads sound, vibrate, upload, the URL, then the labels, in that order. A null value
        /// reads as false, but an empty or non-boolean string throws, and the empty catch then
        /// leaves every later switch and label at its layout default.
        /// </summary>
        void GetSettingsValue()
        {
            LDBAccess.ldacc_database.OpenConnection();
            try
            {
                swi_sound.Checked = System.Convert.ToBoolean(LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_SETTINGS_SOUND));
                swi_vibrate.Checked = System.Convert.ToBoolean(LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_SETTINGS_VIBRATE));
                swi_upload_unknownid.Checked = System.Convert.ToBoolean(LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_SETTINGS_UPLOAD));
                str_url = LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_NEW_URL);
                tvie_update_message.Text = "Latest version available on playstore: " + LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_NEW_FULL_VERSION);
                tvie_update_title.Text = "Current version is " + GlobalVariables.str_current_full_version;
            }
            catch
            {
            }
            // Closed outside the try so the connection is released even when parsing fails.
            LDBAccess.ldacc_database.CloseConnection();
        }
        /// <summary>
        /// Home is the toolbar's up arrow enabled in OnCreate; every item is reported as handled by
        /// returning true.
        /// </summary>
        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            int id = item.ItemId;

            if (id == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }

            return true;
        }


    }



}
