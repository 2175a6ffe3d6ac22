using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using BusinessLogic;

namespace Mobile.Droid
{
    /// <summary>
    /// Launcher screen: opens the local databases, reads the app's version, starts the
    /// notification service and hands over to the main menu.
    /// </summary>
    [Activity(Label = "Attendance", MainLauncher = true, Icon = "@mipmap/icon", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            LDBAccess.ldacc_database = new LocalDataAccess(Path.Combine(FilesDir.AbsolutePath, GlobalVariables.STR_DATABASE_LOCAL));
            LDBAccess.ldacc_photos = new LocalDataAccess(Path.Combine(FilesDir.AbsolutePath, GlobalVariables.STR_DATABASE_PHOTO));
            GlobalVariables.str_current_full_version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;

            StartService(new Intent(this, typeof(global::Classes.ActivityNotifications)));
            StartActivity(typeof(MainMenuActivity));
            Finish();
        }
    }
}
