using Android.App;
using Android.Content;

namespace Mobile.Droid.Classes
{
    /// <summary>
    /// Helpers shared by the screens.
    /// </summary>
    public class GlobalFunctions
    {
        #region Methods
        /// <summary>
        /// Shows a dialog with the title, the message and an OK button that only closes it.
        /// </summary>
        public static void MessageBox(string str_title, string str_message, Context context)
        {
            Android.Support.V7.App.AlertDialog.Builder adb_box = new Android.Support.V7.App.AlertDialog.Builder(context);
            adb_box.SetTitle(str_title);
            adb_box.SetMessage(str_message);
            adb_box.SetPositiveButton("OK", (object e, DialogClickEventArgs s) => { });
            adb_box.Show();
        }

        /// <summary>
        /// Shows the message that the login screen returns when it was cancelled, e.g. by a failed
        /// version check. A cancelled result with no data intent shows nothing.
        /// </summary>
        public static void MessageBoxOnCanceled(Result resultCode, Intent data, Context context)
        {
            if (resultCode == Result.Canceled && data != null)
            {
                MessageBox("Error", data.GetStringExtra("message"), context);
            }
        }
        #endregion
    }
}
