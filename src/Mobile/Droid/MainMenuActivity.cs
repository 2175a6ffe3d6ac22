/*
 * Home menu with image buttons for members and activities and a floating button for settings.
 * After wiring these, it checks the local config for a first-login marker. When the marker is
 * blank or "1", it saves default settings and shows a dialog that sends the user to the login
 * screen to load the member list.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.Media;
using BusinessLogic;
using Android.Views;
using Android.Support.V4.View;
using Android.Support.V4.Graphics.Drawable;
using Mobile.Droid.Classes;
using Android.Support.Design.Widget;

namespace Mobile.Droid
{
    [Activity(Label = "Menu", MainLauncher = false, Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainMenuActivity : AppCompatActivity
    {
        ImageView but_members1;
        ImageView but_activity1;
        FloatingActionButton fabut_settings;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_main_menu);
            but_members1 = FindViewById<ImageView>(Resource.Id.ivie_members1);
            but_activity1 = FindViewById<ImageView>(Resource.Id.ivie_activity1);
            fabut_settings = FindViewById<FloatingActionButton>(Resource.Id.fabut_settings);
            but_members1.Click += delegate { LaunchMembers(); };
            but_activity1.Click += delegate { LaunchActivities(); };
            fabut_settings.Click += delegate { StartActivity(typeof(MainMenuSettingsActivity)); };

            CheckIfNoMembers();
        }

        void CheckIfNoMembers()
        {
            LDBAccess.ldacc_database.OpenConnection();
            // A blank value covers a fresh database where the key was never written; the value "1"
            // also counts as first use.
            if (string.IsNullOrWhiteSpace(LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_IS_FIRST_LOGIN)) || LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_IS_FIRST_LOGIN) == "1")
            {
                // Stored as the text "true" so MainMenuSettingsActivity can parse them with
                // Convert.ToBoolean.
                LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_SETTINGS_SOUND, "true");
                LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_SETTINGS_VIBRATE, "true");
                LDBAccess.ldacc_database.SaveConfig(GlobalVariables.STR_SETTINGS_UPLOAD, "true");
                Android.Support.V7.App.AlertDialog.Builder adb_box = new Android.Support.V7.App.AlertDialog.Builder(this);
                adb_box.SetTitle("First time?");
                adb_box.SetMessage("Looks like its your first time to use this app, you must update the member's list first.");
                adb_box.SetIcon(Android.Resource.Drawable.IcDialogAlert);

                // The dialog cannot be cancelled, so OK is the only way out; it opens MainActivity
                // without finishing this menu, which stays in the back stack.
                adb_box.SetCancelable(false);
                adb_box.SetNeutralButton("OK", (object e, DialogClickEventArgs s) =>
                {
                    StartActivity(typeof(MainActivity));
                }).Show();
            }
            LDBAccess.ldacc_database.CloseConnection();
        }
        void LaunchMembers()
        {
            StartActivity(typeof(MembersActivity));
        }

        void LaunchActivities()
        {
            StartActivity(typeof(ActivitiesActivity));
        }


    }
}
