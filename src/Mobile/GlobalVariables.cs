/*
 * Holds app-wide constants and mutable static state: key names for stored settings, counts and
 * update details, file names of the local databases, per-platform version-control values, the
 * ministry codes, and a few properties that screens set for each other. Every member is static, so
 * there is no per-instance state.
 */
namespace Mobile
{

    public class GlobalVariables
    {
        public static readonly string STR_MEM_LIST = "member_list_last_update";
        public static readonly string STR_IS_FIRST_LOGIN = "is_first_time";
        /// <summary>
        /// The per-ministry count keys use the same codes, in the same order, as ASTR_MINISTRIES.
        /// </summary>
        public static readonly string STR_MEM_CFC_NO = "CFC_count";
        public static readonly string STR_MEM_HOLD_NO = "HOLD_count";
        public static readonly string STR_MEM_SFC_NO = "SFC_count";
        public static readonly string STR_MEM_YFC_NO = "YFC_count";
        public static readonly string STR_MEM_KFC_NO = "KFC_count";
        public static readonly string STR_LAST_USERNAME = "last_username_login";
        public static readonly string STR_LAST_DATABASE = "last_database_url";
        public static readonly string STR_LAST_LOGIN = "last_login_date";
        public static readonly string STR_SETTINGS_SOUND = "settings_sound";
        public static readonly string STR_SETTINGS_VIBRATE = "settings_vibrate";
        public static readonly string STR_SETTINGS_UPLOAD = "settings_upload_unknownid";

        /// <summary>
        /// Mutable, and "0.0.0" until something assigns the running version.
        /// </summary>
        public static string str_current_full_version = "0.0.0";
        public static readonly string STR_NEW_FULL_VERSION = "new_full_version";
        public static readonly string STR_NEW_MAJOR_VERSION = "new_major_version";
        public static readonly string STR_NEW_MINOR_VERSION = "new_minor_version";
        public static readonly string STR_NEW_PATCH_VERSION = "new_patch_version";
        public static readonly string STR_NEW_RELEASE_NOTE = "new_release_note";
        public static readonly string STR_NEW_RELEASE_DATE = "new_release_date";
        public static readonly string STR_NEW_IS_REQUIRED = "new_isRequired";
        public static readonly string STR_NEW_URL = "new_url";

        public static readonly string STR_EXCEPTION_PREFIX_ANDROID = "MD";
        public static readonly string STR_EXCEPTION_PREFIX_IOS = "MI";
        /// <summary>
        /// File names of two separate local databases.
        /// </summary>
        public static readonly string STR_DATABASE_LOCAL = "data.db";
        public static readonly string STR_DATABASE_PHOTO = "photos.db";

        //VERSION CONTROL KEYS
        public static readonly string STR_ANDROID_API_KEY = "YOUR_ANDROID_API_KEY";
        public static readonly string STR_ANDROID_CLIENT_SECRET = "YOUR_ANDROID_CLIENT_SECRET";
        public static readonly string STR_ANDROID_PLATFORM_ID = "1";

        public static readonly string STR_IOS_API_KEY = "YOUR_IOS_API_KEY";
        public static readonly string STR_IOS_CLIENT_SECRET = "YOUR_IOS_CLIENT_SECRET";
        public static readonly string STR_IOS_PLATFORM_ID = "3";

        //DON'T CHANGE ANY VALUES
        public static readonly string[] ASTR_MINISTRIES = new string[] { "CFC", "HOLD", "SFC", "YFC", "KFC" };

        public static string str_device { get; set; }
        /// <summary>
        /// ActivitiesActivity sets this from the tapped row just before it starts
        /// ActivitiesViewActivity; it is 0 until then.
        /// </summary>
        public static int int_activity_id { get; set; }
        public static string str_session_username { get; set; }

        /// <summary>
        /// ActivityNotifications posts with this id every time, so each post replaces the previous
        /// notification instead of adding another.
        /// </summary>
        public static readonly int INT_ANDROID_NOTIFICATION_ID = 21296;

    }
}
