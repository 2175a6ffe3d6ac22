#pragma warning disable 1591
// Resource ids of the app's resources in this folder, kept beside them as Xamarin's
// Resource.designer.cs is: each name is a file under Resources/ or an @+id/ in a layout or menu.

[assembly: global::Android.Runtime.ResourceDesignerAttribute("Mobile.Droid.Resource", IsApplication = true)]

namespace Mobile.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ic_main_logo = 2130837504;
            public const int icon_person_black = 2130837505;
        }

        public partial class Id
        {
            public const int Toolbar = 2131361792;
            public const int vfli_filpper = 2131361793;
            public const int spi_activity_list = 2131361794;
            public const int tvie_venue = 2131361795;
            public const int tvie_start_date = 2131361796;
            public const int spi_area_select = 2131361797;
            public const int spi_activity_types = 2131361798;
            public const int etex_notes = 2131361799;
            public const int swi_isforregistered = 2131361800;
            public const int swi_isforknowndataonly = 2131361801;
            public const int swi_isallowedmultipleattendance = 2131361802;
            public const int but_download = 2131361803;
            public const int but_done = 2131361804;
            public const int toolbar = 2131361805;
            public const int tvie_no_activities = 2131361806;
            public const int lvie_activities_list = 2131361807;
            public const int etex_name = 2131361808;
            public const int etex_venue = 2131361809;
            public const int etex_date_start = 2131361810;
            public const int etex_date_end = 2131361811;
            public const int but_save = 2131361812;
            public const int tvie_activity_name = 2131361813;
            public const int tvie_activity_dates = 2131361814;
            public const int tvie_activity_type = 2131361815;
            public const int tvie_area = 2131361816;
            public const int tvie_notes = 2131361817;
            public const int tvie_total_pax = 2131361818;
            public const int but_capture = 2131361819;
            public const int but_upload = 2131361820;
            public const int tool = 2131361821;
            public const int etex_search_members = 2131361822;
            public const int ibut_clear_search = 2131361823;
            public const int tvie_search_status = 2131361824;
            public const int isv_search_result = 2131361825;
            public const int rlay_current = 2131361826;
            public const int ivie_id = 2131361827;
            public const int tvie_fullname = 2131361828;
            public const int tvie_member_id = 2131361829;
            public const int tvie_area_service = 2131361830;
            public const int tvie_isbirthday = 2131361831;
            public const int tvie_weddingday = 2131361832;
            public const int but_attendance_undo = 2131361833;
            public const int spi_url_select = 2131361834;
            public const int etex_username = 2131361835;
            public const int etex_password = 2131361836;
            public const int but_login = 2131361837;
            public const int but_cancel = 2131361838;
            public const int ivie_members1 = 2131361839;
            public const int ivie_activity1 = 2131361840;
            public const int fabut_settings = 2131361841;
            public const int too_main_menu_settings = 2131361842;
            public const int swi_sound = 2131361843;
            public const int swi_vibrate = 2131361844;
            public const int swi_upload_unknownid = 2131361845;
            public const int tvie_update_title = 2131361846;
            public const int tvie_update_message = 2131361847;
            public const int but_goto_playstore = 2131361848;
            public const int tvie_members_count = 2131361849;
            public const int tvie_last_update = 2131361850;
            public const int lvie_members_list = 2131361851;
            public const int tvie_ministry = 2131361852;
            public const int but_update = 2131361853;
            public const int tvie_update_result = 2131361854;
            public const int vfli_flipper = 2131361855;
            public const int tvie_message = 2131361856;
            public const int spi_activity_select = 2131361857;
            public const int but_submit = 2131361858;
            public const int tvie_status = 2131361859;
            public const int tvie_sub_status = 2131361860;
            public const int item_delete_event = 2131361861;
            public const int item_add_event = 2131361862;
            public const int item_event_download = 2131361863;
            public const int item_update_members = 2131361864;
        }

        public partial class Layout
        {
            public const int ActivitiesAddFromOGDActivity = 2131427328;
            public const int activity_activities = 2131427329;
            public const int activity_activities_add = 2131427330;
            public const int activity_activities_view = 2131427331;
            public const int activity_capture_attendance_search = 2131427332;
            public const int activity_main = 2131427333;
            public const int activity_main_menu = 2131427334;
            public const int activity_main_menu_settings = 2131427335;
            public const int activity_members = 2131427336;
            public const int activity_members_update = 2131427337;
            public const int activity_upload = 2131427338;
        }

        public partial class Menu
        {
            public const int activities_view_menu = 2131492864;
            public const int events_menu = 2131492865;
            public const int members_menu = 2131492866;
        }

        public partial class Mipmap
        {
            public const int icon = 2130903040;
        }
    }
}
