/*
 * Drives the app's screens end to end through the App and Host helpers. Each test seeds the local
 * databases in a callback given to App.Start. It then moves through the app by tapping, typing,
 * picking and toggling views named by their resource ids, and waits for the expected activity.
 * Checks cover both what the screen shows and what App.Db reads back from storage. The static
 * helpers OpenCapture, Confirm and AttendanceRows share the capture steps that several tests
 * repeat. AttendanceRows reads the activity id from GlobalVariables, so it counts rows for
 * whichever activity the app holds as current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Mobile.Droid;
using Xunit;

namespace Mobile.Tests
{
    /// <summary>The offline jobs, run through the app's screens as a user runs them.</summary>
    public class ScreenTests
    {
        /// <summary>
        /// With first use flagged, start must raise the first-time dialog, create both database
        /// files in the files directory and report the upload setting as "true" without any
        /// seeding; pressing OK then has to lead on to MainActivity.
        /// </summary>
        [Fact]
        public void Start_OpensTheMainMenuAndOnFirstUseSendsTheUserToLogIn()
        {
            App.Start(boo_first_use: true);

            Assert.StartsWith("Looks like its your first time", App.Dialog("First time?"));
            Assert.True(File.Exists(Path.Combine(Host.FilesDir, "data.db")) && File.Exists(Path.Combine(Host.FilesDir, "photos.db")));
            Assert.Equal("2.0.0", GlobalVariables.str_current_full_version);
            Assert.Equal("true", App.Db(db => db.GetConfig(GlobalVariables.STR_SETTINGS_UPLOAD)));

            Host.Press("OK");
            App.Wait<MainActivity>();
        }

        /// <summary>
        /// The count label and the list row count must agree, first for all 30 seeded members and
        /// then for the one match; the final menu item has to return to MainActivity.
        /// </summary>
        [Fact]
        public void MembersList_SearchesAndCountsTheLocalMembers()
        {
            App.Start(db => App.Members(db, 30));
            Host.Tap("ivie_members1");
            App.Wait<MembersActivity>();
            Assert.Equal("30 member(s) found", App.Text(Resource.Id.tvie_members_count));
            Assert.Equal(30, App.Rows(Resource.Id.lvie_members_list));

            // Lower-case "member07" finds Member07, so the search ignores case at least for names.
            // The id shown follows the seeding pattern of 100 plus the member number, so member 7
            // becomes PM-2019-000107.
            Host.TypeText("etex_search_members", "member07");
            Assert.Equal("1 member(s) found", App.Text(Resource.Id.tvie_members_count));
            Assert.Equal("Member07, First - Sector 1 (PM-2019-000107)", Host.Run(() => Host.Top.FindViewById<ListView>(Resource.Id.lvie_members_list).RowText(0)));

            Host.Menu("item_update_members");
            App.Wait<MainActivity>();
        }

        /// <summary>
        /// With nothing seeded the empty label must be Visible; the next test checks that it turns
        /// Gone once rows exist.
        /// </summary>
        [Fact]
        public void ActivitiesList_WithoutActivitiesShowsTheEmptyMessage()
        {
            App.Start();
            Host.Tap("ivie_activity1");
            App.Wait<ActivitiesActivity>();
            Assert.Equal(ViewStates.Visible, Host.Run(() => Host.Top.FindViewById(Resource.Id.tvie_no_activities).Visibility));
        }

        [Fact]
        public void ActivitiesList_ShowsTheNewestFirstAndOpensAddAndDetail()
        {
            // The activities are seeded oldest first, so the expected rows prove the list sorts by
            // start date descending and formats each date as short month, day and year.
            App.Start(db => { App.Activity(db, "Older", "2026-01-10"); App.Activity(db, "Newer", "2026-02-20"); });
            Host.Tap("ivie_activity1");
            App.Wait<ActivitiesActivity>();
            Assert.Equal(new[] { "Newer - Feb 20, 2026", "Older - Jan 10, 2026" }, Host.Run(() => new[] { 0, 1 }.Select(Host.Top.FindViewById<ListView>(Resource.Id.lvie_activities_list).RowText).ToArray()));
            Assert.Equal(ViewStates.Gone, Host.Run(() => Host.Top.FindViewById(Resource.Id.tvie_no_activities).Visibility));

            Host.Menu("item_add_event");
            App.Wait<ActivitiesAddActivity>();
            Host.Back();
            App.Wait<ActivitiesActivity>();
            // After the descending sort row 1 is Older, so the detail title proves the pick opens
            // that row's own activity rather than the first.
            Host.Pick("lvie_activities_list", 1);
            App.Wait<ActivitiesViewActivity>();
            Assert.Equal("Older", App.Text(Resource.Id.tvie_activity_name));
        }

        /// <summary>
        /// Two refusals come before a valid save: an empty name raises No name, and a day that
        /// February does not have raises Invalid date.
        /// </summary>
        [Fact]
        public void AddActivity_RefusesAnEmptyNameOrABadDateAndSavesTheForm()
        {
            App.Start(db =>
            {
                // The saved MinistryCode is expected to be CFC, taken from this last-database
                // setting, and the one activity type carrying that code becomes the saved
                // ActivityType.
                db.SaveConfig(GlobalVariables.STR_LAST_DATABASE, "CFC");
                db.SaveArea(new List<Dictionary<string, object>> { App.Area("3", "Sector 1"), App.Area("4", "Chapter A") });
                db.SaveActivityType(new List<Dictionary<string, object>> { new Dictionary<string, object> { { "Name", "Teaching" }, { "MinistryCode", "CFC" } } });
            });
            Host.Tap("ivie_activity1");
            App.Wait<ActivitiesActivity>();
            Host.Menu("item_add_event");
            App.Wait<ActivitiesAddActivity>();

            Host.Tap("but_save");
            App.Dialog("No name");
            Host.Press("OK");
            Host.TypeText("etex_name", "Bible Study");
            Host.TypeText("etex_date_start", "2026-02-30");
            Host.Tap("but_save");
            App.Dialog("Invalid date");
            Host.Press("OK");

            Host.TypeText("etex_date_start", "2026-05-01");
            Host.TypeText("etex_date_end", "2026-05-02");
            Host.TypeText("etex_venue", "Room 5");
            // Picking index 1 of the area spinner must store Sector 1 as AreaName.
            Host.Pick("spi_area_select", 1);
            // One toggle turns registered-only on, stored as "1"; multiple attendance is left
            // alone and stored as "0".
            Host.Toggle("swi_isforregistered");
            Host.Tap("but_save");
            App.Wait<ActivitiesActivity>();

            var dic_saved = App.NewestActivity();
            // Dates go through Convert.ToDateTime, so the check holds whatever type the stored
            // values come back as.
            Assert.Equal(("Bible Study", new DateTime(2026, 5, 1), new DateTime(2026, 5, 2), "Room 5"), (dic_saved["Name"], Convert.ToDateTime(dic_saved["DateStart"]), Convert.ToDateTime(dic_saved["DateEnd"]), dic_saved["Venue"]));
            Assert.Equal(("Sector 1", "Teaching", "CFC", "1", "0"), (dic_saved["AreaName"], dic_saved["ActivityType"], dic_saved["MinistryCode"], dic_saved["IsForRegisteredOnly"], dic_saved["HasMultipleAttendance"]));
        }

        /// <summary>
        /// Two attendance rows for one activity give Pax: 2; each label carries its prefix on
        /// screen. Deleting needs the confirmation answer before the list is shown again.
        /// </summary>
        [Fact]
        public void ActivityDetail_ShowsTheHeadCountAndDeletesAfterConfirmation()
        {
            App.Start(db =>
            {
                App.Members(db, 2);
                int int_id = App.Activity(db, "Retreat");
                db.SaveAttendance(int_id, "PM-2019-000101");
                db.SaveAttendance(int_id, "RF0002");
            });
            App.OpenActivity();
            Assert.Equal(("Retreat", "Venue: Hall", "Area: Sector 1", "Pax: 2"), (App.Text(Resource.Id.tvie_activity_name), App.Text(Resource.Id.tvie_venue), App.Text(Resource.Id.tvie_area), App.Text(Resource.Id.tvie_total_pax)));

            Host.Menu("item_delete_event");
            App.Dialog("Delete activity");
            Host.Press("Yes, delete");
            App.Wait<ActivitiesActivity>();
            // Polling is used because the list can still hold the deleted row right after the
            // activity appears.
            App.Until(() => App.Rows(Resource.Id.lvie_activities_list) == 0);
            Assert.Single(App.Db(db => db.GetActivities(1)));
        }

        /// <summary>
        /// Opens the activity at the given list row and starts capture, then waits until the search
        /// results hold at least one row so callers can pick a row at once.
        /// </summary>
        static ActivitiesViewCaptureAttendanceSearch OpenCapture(int int_row = 0)
        {
            App.OpenActivity(int_row);
            Host.Tap("but_capture");
            var capture = App.Wait<ActivitiesViewCaptureAttendanceSearch>();
            App.Until(() => App.Rows(Resource.Id.isv_search_result) > 0);
            return capture;
        }

        /// <summary>
        /// Picking a result only asks for confirmation; attendance is saved by answering Yes in the
        /// dialog.
        /// </summary>
        static void Confirm(int int_row)
        {
            Host.Pick("isv_search_result", int_row);
            App.Dialog("Confirmation");
            Host.Press("Yes");
        }

        static int AttendanceRows() => App.Db(db => db.GetAttendance(GlobalVariables.int_activity_id).Count);

        /// <summary>
        /// Confirming row 0 adds member 1, id PM-2019-000101. The header then shows Pax: 1 with
        /// that member's name and area, and undo empties the stored attendance again.
        /// </summary>
        [Fact]
        public void Capture_ConfirmsAMemberShowsTheHeadCountAndUndoes()
        {
            App.Start(db => { App.Members(db, 3); App.Activity(db, "Assembly"); });
            OpenCapture();
            Confirm(0);
            App.Toast("PM-2019-000101 successfully added.");
            Assert.Equal(("Pax: 1", "Member01, First M", "HH - Sector 1"), (App.Text(Resource.Id.tvie_total_pax), App.Text(Resource.Id.tvie_fullname), App.Text(Resource.Id.tvie_area_service)));

            Host.Tap("but_attendance_undo");
            App.Dialog("Confirmation");
            Host.Press("Yes, undo");
            App.Toast("Attendanee removed successfully.");
            Assert.Equal(0, AttendanceRows());
        }

        [Fact]
        public void Capture_RefusesARepeatUnlessTheActivityAllowsIt()
        {
            // The multiple-attendance flag is 0 for Single and 1 for Multiple. Multiple has the
            // later date, so it is row 0 and OpenCapture(1) opens Single, where a second confirm
            // of the same member is refused.
            App.Start(db => { App.Members(db, 3); App.Activity(db, "Single", "2026-01-01", "0"); App.Activity(db, "Multiple", "2026-01-02", "1"); });
            OpenCapture(1);
            Confirm(0);
            Confirm(0);
            App.Toast("PM-2019-000101 is already in the attendance list.");
            Assert.Equal(1, AttendanceRows());

            Host.Back();
            App.Wait<ActivitiesViewActivity>();
            Host.Back();
            App.Wait<ActivitiesActivity>();
            Host.Back();
            // Row 0 is Multiple: the same member is stored twice, yet Pax stays 1, so the head
            // count counts distinct members rather than rows.
            OpenCapture(0);
            Confirm(0);
            Confirm(0);
            App.Until(() => AttendanceRows() == 2);
            Assert.Equal("Pax: 1", App.Text(Resource.Id.tvie_total_pax));
        }

        [Fact]
        public void Capture_ForRegisteredOnlyRefusesAMemberWhoIsNotRegistered()
        {
            // The Seminar is registered-only and lists only member 2 as a registrant. Confirming
            // member 1 raises Not registered and saves nothing, while member 2 in row 1 is added.
            App.Start(db =>
            {
                App.Members(db, 2);
                int int_id = App.Activity(db, "Seminar", str_registered: "1");
                db.SaveActivityRegistrant(new List<Dictionary<string, object>> { new Dictionary<string, object> { { "ActivityID", int_id }, { "MemberID", "PM-2019-000102" }, { "RegistrationType", "Paid" }, { "RegistrationAmount", "100" } } });
            });
            OpenCapture();
            Confirm(0);
            Assert.Equal("PM-2019-000101 is not registered on this event.", App.Dialog("Not registered"));
            Host.Press("OK");
            Confirm(1);
            App.Toast("PM-2019-000102 successfully added.");
            Assert.Equal(1, AttendanceRows());
        }

        [Fact]
        public void Capture_PagesTheMemberListAndShowsGreetingsAndPhoto()
        {
            App.Start(db =>
            {
                App.Members(db, 30);
                // Member 31 is built with today's date and later gets a photo, and the test
                // expects the birthday greeting for this member alone.
                db.SaveMember(new List<Dictionary<string, object>> { App.Member(31, DateTime.Today.ToString("yyyy-MM-dd")) });
                App.Activity(db, "Assembly");
            });
            App.Db(db => db.SavePhoto(new List<Dictionary<string, object>> { new Dictionary<string, object> { { "MemberID", "PM-2019-000131" }, { "MinistryCode", "CFC" }, { "Photo", Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==") } } }), LDBAccess.ldacc_photos);
            OpenCapture();
            // The list first holds 25 rows; all 31 appear only after two scroll events, so results
            // arrive in pages.
            Assert.Equal(25, App.Rows(Resource.Id.isv_search_result));
            Host.Run(() => { Host.Scroll("isv_search_result"); Host.Scroll("isv_search_result"); });
            App.Until(() => App.Rows(Resource.Id.isv_search_result) == 31);

            // Row 30 is member 31, so the greeting and a bitmap photo appear. Confirming row 0
            // then clears the greeting and falls back to the default person icon.
            Confirm(30);
            App.Until(() => App.Text(Resource.Id.tvie_isbirthday) == "Happy Birthday!");
            Assert.Contains("ivie_id ImageView image=bitmap of 67 bytes", Host.Screen());
            Confirm(0);
            App.Until(() => App.Text(Resource.Id.tvie_fullname) == "Member01, First M");
            Assert.Equal("", App.Text(Resource.Id.tvie_isbirthday));
            Assert.Contains("ivie_id ImageView image=@drawable/icon_person_black", Host.Screen());

            // Both searches run in one UI-thread block. The final count of 10 matches only
            // Member20 to Member29, since Member02 does not contain "member2", so the broader
            // first search must not be what stays on screen.
            Host.Run(() => { Host.TypeText("etex_search_members", "member"); Host.TypeText("etex_search_members", "member2"); });
            App.Until(() => App.Rows(Resource.Id.isv_search_result) == 10);
        }

        /// <summary>
        /// Sound and upload are toggled, vibrate is not. They read back as "False" and "True" while
        /// vibrate keeps its seeded "true", so the switches store a capitalised form.
        /// </summary>
        [Fact]
        public void Settings_KeepTheSwitchesAndOpenTheSavedStoreLink()
        {
            App.Start(db =>
            {
                db.SaveConfig(GlobalVariables.STR_SETTINGS_SOUND, "true");
                db.SaveConfig(GlobalVariables.STR_SETTINGS_VIBRATE, "true");
                db.SaveConfig(GlobalVariables.STR_SETTINGS_UPLOAD, "false");
            });
            Host.Tap("fabut_settings");
            App.Wait<MainMenuSettingsActivity>();
            Assert.Equal("Current version is 2.0.0", App.Text(Resource.Id.tvie_update_title));
            Host.Toggle("swi_sound");
            Host.Toggle("swi_upload_unknownid");
            Host.Tap("but_goto_playstore");
            // With no new URL stored, the store button refuses with Invalid URL.
            App.Dialog("Invalid URL");
            Host.Press("OK");

            Assert.Equal(("False", "true", "True"), App.Db(db => (db.GetConfig(GlobalVariables.STR_SETTINGS_SOUND), db.GetConfig(GlobalVariables.STR_SETTINGS_VIBRATE), db.GetConfig(GlobalVariables.STR_SETTINGS_UPLOAD))));
            App.Db(db => db.SaveConfig(GlobalVariables.STR_NEW_URL, "https://store.example/app"));
            // Leaving and reopening settings checks that the upload switch stays checked and that
            // the button now opens the URL saved meanwhile.
            Host.Menu("home");
            App.Wait<MainMenuActivity>();
            Host.Tap("fabut_settings");
            App.Wait<MainMenuSettingsActivity>();
            Assert.True(Host.Run(() => Host.Top.FindViewById<CompoundButton>(Resource.Id.swi_upload_unknownid).Checked));
            Host.Tap("but_goto_playstore");
            App.Until(() => Host.OpenedUrls.Contains("https://store.example/app"));
        }

        [Fact]
        public void NotificationService_PostsANotificationThatOpensTheLauncher()
        {
            App.Start();
            // A second launch from the assembly holding SplashScreen must still reach
            // MainMenuActivity. The notification with the app's id can then take up to 120000 ms
            // to appear; its content intent must target SplashScreen and its title must be Button
            // Clicked.
            Host.Launch(typeof(SplashScreen).Assembly, Host.FilesDir);
            App.Wait<MainMenuActivity>();
            Assert.True(Host.WaitFor(() => Host.Notifications.ContainsKey(GlobalVariables.INT_ANDROID_NOTIFICATION_ID), 120000));
            Notification notification = Host.Notifications[GlobalVariables.INT_ANDROID_NOTIFICATION_ID];
            Assert.Equal(typeof(SplashScreen), notification.pin_content.intent.Component);
            Assert.Equal("Button Clicked", notification.str_title);
            // The second start, and the services of earlier tests' starts, add no loop of their own.
            Assert.False(Host.WaitFor(() => Host.Posted.Count > 1, 2000));
        }

    }
}
