/*
 * Signs a user in to a chosen ministry's server and sends them on to the next screen. On creation
 * it reads the ministry list from the local database into two parallel lists, fills the spinner
 * with the codes, and restores the last username and ministry. It then starts a background thread
 * that asks the version server for a newer release; a required update blocks the screen with a
 * dialog that leads to settings. Tapping login checks that both fields are filled, then builds the
 * shared OGDAccess client for the selected entry on another thread and signs in. On success it
 * saves the credentials used, picks the next activity from the intent flags passed in, and
 * finishes.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Mobile.Droid.Classes;
using System.Collections.Generic;
using System.Threading;
using BusinessLogic;
using System.Threading.Tasks;
using Android.Content;

namespace Mobile.Droid
{
    [Activity(Label = "Login", MainLauncher = false, Icon = "@mipmap/icon", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity 
    {
        /// <summary>
        /// Server URLs, index-aligned with lis_code: entry i of each comes from the same database
        /// row, so one spinner position selects both.
        /// </summary>
        List<string> lis_url;
        List<string> lis_code;
        Spinner spi_url_select;
        EditText etex_username;
        EditText etex_password;
        /// <summary>
        /// Flags read from the starting intent that choose which activity opens after a successful
        /// login.
        /// </summary>
        bool boo_isActivityUpload;
        bool boo_isActivityDownload;
        /// <summary>
        /// Progress dialog shared by the update check and the login; each background path dismisses
        /// it when it is done.
        /// </summary>
        ProgressDialog pdia_dialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView (Resource.Layout.activity_main);
            Button but_login = (Button)FindViewById(Resource.Id.but_login);
            Button but_cancel = (Button)FindViewById(Resource.Id.but_cancel);
            spi_url_select = (Spinner)FindViewById(Resource.Id.spi_url_select);
            etex_password = (EditText)FindViewById(Resource.Id.etex_password);
            etex_username = (EditText)FindViewById(Resource.Id.etex_username);

            but_login.Click += BtnLogin_Click;
            but_cancel.Click += But_cancel_Click;
            lis_code = new List<string>();
            lis_url = new List<string>();

            // Populate the ministry dropdown.
            LDBAccess.ldacc_database.OpenConnection();

            // Each row must carry the Code and InfosystemURL keys, because a missing key makes the
            // dictionary indexer throw inside OnCreate. An empty list leaves the spinner empty.
            List<Dictionary<string, object>> lis_urls = LDBAccess.ldacc_database.GetMinistries(); //getting Ministry List from database
            LDBAccess.ldacc_database.CloseConnection();
            // Rows are appended in the order they are returned, which keeps both lists aligned and
            // sets the spinner's order.
            foreach (Dictionary<string, object> dic_each_code in lis_urls)
            {
                lis_code.Add(dic_each_code["Code"].ToString());
                lis_url.Add(dic_each_code["InfosystemURL"].ToString());
            }
            ArrayAdapter<string> spin_adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, lis_code);
            spin_adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spi_url_select.Adapter = spin_adapter;

            // GetConfig - Get last login credentials
            LDBAccess.ldacc_database.OpenConnection();
            // Restores the username that BtnLogin_Click saved after the last successful login.
            etex_username.Text = LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_LAST_USERNAME);
            // IndexOf returns -1 when the saved database code is no longer in the list or was
            // never saved; the first ministry, which the spinner shows then, is selected instead.
            spi_url_select.SetSelection (Math.Max (0, lis_code.IndexOf (LDBAccess.ldacc_database.GetConfig (GlobalVariables.STR_LAST_DATABASE))));
            LDBAccess.ldacc_database.CloseConnection();
            // Both flags default to false, so a plain launch goes to MembersUpdateArea after
            // login.
            boo_isActivityUpload = Intent.GetBooleanExtra("isActivityUpload", false);
            boo_isActivityDownload = Intent.GetBooleanExtra("isActivityDownload", false);

            // The dialog stays up until CheckForUpdates dismisses it or finishes the activity. The
            // check runs on a new thread so OnCreate returns without waiting on the network.
            pdia_dialog = ProgressDialog.Show(this, "Checking for new update(s)", "Connecting to the server...", true);
            new Thread(new ThreadStart(() =>
            {
                CheckForUpdates();
            })).Start();

        }

        private void But_cancel_Click(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Finishing in OnStop closes this screen whenever it stops being visible, so it is not
        /// kept in the back stack.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            Finish();
        }

        // Gets the latest version from the server.
        async void CheckForUpdates()
        {
            try
            {
                await Task.Delay(500);
                VersionControlAccess vercon_access = new VersionControlAccess(GlobalVariables.STR_ANDROID_PLATFORM_ID, GlobalVariables.STR_ANDROID_API_KEY, GlobalVariables.STR_ANDROID_CLIENT_SECRET);
                Dictionary<string, object> dic_latest_version = vercon_access.GetLatestVersion();

                // A response carrying an "error" key ends the screen through a dialog that cannot
                // be cancelled. D6 pads 13 to "000013" in the shown code.
                if (dic_latest_version.ContainsKey("error"))
                {
                    RunOnUiThread(() => DialogWithFinish("Error: " + GlobalVariables.STR_EXCEPTION_PREFIX_ANDROID + 13.ToString("D6"), " Unable to check for new update, downloading members will not continue."));
                }
                else
                {
                    // System.Version compares each part as a number, so a remote 1.2.10 beats a
                    // local 1.2.9 (result 1) where a string comparison would not. Equal or older
                    // versions give 0 or less, and then nothing is saved or shown.
                    System.Version current_version = new System.Version(GlobalVariables.str_current_full_version);
                    System.Version remote_version = new System.Version(dic_latest_version["fullversion"].ToString());

                    int result = remote_version.CompareTo(current_version);

                    if (result > 0)
                    {
                        // The newer release's fields are stored in config so
                        // MainMenuSettingsActivity can later show its version and open its URL.
                        // Any missing key throws and lands in the catch below.
                        LDBAccess.ldacc_database.OpenConnection();
                        LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_NEW_FULL_VERSION, dic_latest_version["fullversion"].ToString());
                        LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_NEW_MAJOR_VERSION, dic_latest_version["majorversion"].ToString());
                        LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_NEW_MINOR_VERSION, dic_latest_version["minorversion"].ToString());
                        LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_NEW_PATCH_VERSION, dic_latest_version["patchversion"].ToString());
                        LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_NEW_RELEASE_NOTE, dic_latest_version["releasenote"].ToString());
                        LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_NEW_IS_REQUIRED, dic_latest_version["isrequired"].ToString());
                        LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_NEW_RELEASE_DATE, dic_latest_version["releasedate"].ToString());
                        LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_NEW_URL, dic_latest_version["url"].ToString());
                        LDBAccess.ldacc_database.CloseConnection();

                        // isrequired is compared as text, so only the exact string "1" forces the
                        // update; that dialog opens settings, which holds the store link, when it
                        // is closed.
                        if (dic_latest_version["isrequired"].ToString() == "1")
                        {
                            RunOnUiThread(() => DialogWithFinish("Update required", "A new version(" + dic_latest_version["fullversion"].ToString() +") is required, please update your app first before proceeding.", true));
                        }
                        else
                        {
                            RunOnUiThread(() => GlobalFunctions.MessageBox("New Update", "A new update is detected, we recommended you to update your application. Update note(s): \n" + dic_latest_version["releasenote"].ToString(), this));
                            pdia_dialog.Dismiss(); //Close the dialog box
                        }
                    }
                }
            }
            catch (Exception exc_ogd)
            {
                // On any exception the activity finishes with Result.Canceled and puts the error
                // text in the "message" extra for the activity that started it.
                LDBAccess.ldacc_database.CloseConnection();
                RunOnUiThread(() => {
                    Android.Content.Intent dataIntent = new Android.Content.Intent();
                    dataIntent.PutExtra("message", GlobalVariables.STR_EXCEPTION_PREFIX_ANDROID + 13.ToString("D6") + ": " + exc_ogd.Message);
                    SetResult(Android.App.Result.Canceled, dataIntent);
                    this.Finish();
                });
            }
						
			// Dismisses the checking dialog once the check has ended, whichever branch ran.
			pdia_dialog.Dismiss(); //Close the dialog box
        }

        /// <summary>
        /// Shows a modal alert that only its Okay button can close, and that button always finishes
        /// this activity; when boo_open_settings is true it first starts MainMenuSettingsActivity.
        /// </summary>
        void DialogWithFinish(string str_title, string str_message, bool boo_open_settings = false)
        {
            Android.Support.V7.App.AlertDialog.Builder adb_box = new Android.Support.V7.App.AlertDialog.Builder(this);
            adb_box.SetTitle(str_title);
            adb_box.SetMessage(str_message);
            adb_box.SetCancelable(false);
            adb_box.SetNeutralButton("Okay", (object e, DialogClickEventArgs s) =>
            {
                if (boo_open_settings)
                {
                    Android.Content.Intent int_settings = new Android.Content.Intent(this, typeof(MainMenuSettingsActivity));
                    StartActivity(int_settings);
                    Finish();
                }
                else
                {
                    Finish();
                }
            });
            var dialog = adb_box.Create();
            dialog.Show();
        }

        /// <summary>
        /// Both fields must be non-blank before any request is sent; otherwise a message names the
        /// first missing field, with the username checked before the password.
        /// </summary>
        private void BtnLogin_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(etex_username.Text) && !string.IsNullOrWhiteSpace(etex_password.Text))
            {
                pdia_dialog = ProgressDialog.Show(this, "Login", "Please wait...", true);
                new Thread(new ThreadStart(() =>
                {
                    // Rebuilds the shared OGDAccess client for the selected ministry on every
                    // attempt; later activities reach it through that static field.
                    OGDAccess.ogddacc_access = new OGDDataAccess(lis_url[spi_url_select.SelectedItemPosition], lis_code[spi_url_select.SelectedItemPosition]);

                    try
                    {
                        int int_result = OGDAccess.ogddacc_access.Login(etex_username.Text, etex_password.Text);
                        // Login returns -1 for a rejected username or password and 1 for success;
                        // any other value is shown as a connection error.
                        if (int_result == -1)
                        {
                            //Wrong username or password.
                            RunOnUiThread(() => GlobalFunctions.MessageBox("Login", "Incorrect username/password.", this));
                        }
                        else if (int_result == 1)
                        {
                            // The default target is MembersUpdateArea. The upload flag overrides
                            // it and the download flag is checked last, so if both are set
                            // ActivitiesAddFromOGDActivity opens.
                            Android.Content.Intent int_member_updateLanding = new Android.Content.Intent(this, typeof(MembersUpdateArea));
                            if (boo_isActivityUpload)
                                int_member_updateLanding = new Android.Content.Intent(this, typeof(ActivitiesViewUpload));
                            if (boo_isActivityDownload)
                                int_member_updateLanding = new Android.Content.Intent(this, typeof(ActivitiesAddFromOGDActivity));
                            int_member_updateLanding.PutExtra("url", lis_url[spi_url_select.SelectedItemPosition]);
                            int_member_updateLanding.PutExtra("code", lis_code[spi_url_select.SelectedItemPosition]);
                            // These values are saved only after a successful login, and OnCreate
                            // uses them to prefill the form next time.
                            LDBAccess.ldacc_database.OpenConnection();
                            LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_LAST_USERNAME, etex_username.Text);
                            LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_LAST_DATABASE, lis_code[spi_url_select.SelectedItemPosition]);
                            LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_LAST_LOGIN, DateTime.Now.ToString());
                            LDBAccess.ldacc_database.CloseConnection();
                            // ForwardResult passes this activity's result target on to the started
                            // activity, so that activity's SetResult reaches whoever launched the
                            // login screen.
                            int_member_updateLanding.SetFlags(ActivityFlags.ForwardResult);
                            StartActivity(int_member_updateLanding);
                            Finish(); //Close current activity
                        }
                        else
                        {
                            //Internet connection error.
                            RunOnUiThread(() => GlobalFunctions.MessageBox("Login", "Internet Connection Error", this));
                        }
                    }
                    catch (ArgumentException aexc_exception)
                    {
                        // Only ArgumentException is caught here; the box shows its message
                        // followed by any inner exception.
                        RunOnUiThread(() => GlobalFunctions.MessageBox("Error", aexc_exception.Message + aexc_exception.InnerException, this));
                    }
                    // Runs after every outcome above, including the success path.
                    pdia_dialog.Dismiss();
                })).Start();
            }
            else if (string.IsNullOrWhiteSpace(etex_username.Text))
            {
                GlobalFunctions.MessageBox("No Username", "Please enter a username", this);
            }
            else if (string.IsNullOrWhiteSpace(etex_password.Text))
            {
                GlobalFunctions.MessageBox("No Password", "Please enter a password", this);
            }
        }
    }
}
