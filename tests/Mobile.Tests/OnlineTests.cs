/*
 * Runs the app's online jobs through its screens against the server App.Server starts, then checks
 * the dialogs, the saved config, the local database and the activities and attendance the server
 * recorded. Each test begins with App.Start, which reloads the server's data from its file and
 * routes the device back to it, so Latest, a changed Version.Key, an added server activity or a
 * rerouted device only last until the next test starts. The helpers read and change that shared
 * server data and the app's database through App.Db. Tests run one at a time, as the assembly
 * attribute in App.cs disables parallelization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using Mobile.Droid;
using Xunit;

namespace Mobile.Tests
{
    /// <summary>The online jobs, run through the app's screens against the membership-site replacement.</summary>
    public class OnlineTests
    {
        /// <summary>
        /// Goes through App.Db, so the read runs on the UI thread with the app's database opened
        /// and closed around it; the tests expect "" for a key the job never wrote.
        /// </summary>
        static string Config(string str_key) => App.Db(db => db.GetConfig(str_key));

        /// <summary>Runs the action with the version service announcing another latest version.</summary>
        static void Latest(string str_version, string str_required)
        {
            // Changes the version service's reply in place on the loaded server data, so it must
            // run after App.Start, whose reload would otherwise undo it.
            var dic_latest = App.Server.Data.Version.Latest;
            (dic_latest["fullversion"], dic_latest["isrequired"], dic_latest["url"]) = (str_version, str_required, "https://store.example/new");
        }

        /// <summary>
        /// Opens the activities list and chooses its download item; in these tests that leads to
        /// the login screen, MainActivity, where the version check runs first.
        /// </summary>
        static void OpenDownload()
        {
            Host.Tap("ivie_activity1");
            App.Wait<ActivitiesActivity>();
            Host.Menu("item_event_download");
        }

        [Fact]
        public void VersionCheck_SameVersionLetsTheLoginScreenStay()
        {
            App.Start();
            OpenDownload();
            App.Wait<MainActivity>();
            // When the announced version matches the app's, no dialog appears and the login screen
            // stays on top.
            Assert.Null(Host.Run(() => Host.TopDialog));
            // Nothing is saved for the settings screen when there is no newer version.
            Assert.Equal("", Config(GlobalVariables.STR_NEW_FULL_VERSION));
        }

        [Fact]
        public void VersionCheck_NewerOptionalVersionIsAnnouncedAndSavedForTheSettings()
        {
            App.Start();
            // "0" marks the newer version as optional.
            Latest("2.1.0", "0");
            OpenDownload();
            App.Dialog("New Update");
            // The version, required flag and link are saved before the user answers, so the
            // settings screen can show them later.
            Assert.Equal(("2.1.0", "0", "https://store.example/new"), (Config(GlobalVariables.STR_NEW_FULL_VERSION), Config(GlobalVariables.STR_NEW_IS_REQUIRED), Config(GlobalVariables.STR_NEW_URL)));
            Host.Press("OK");
            // Dismissing an optional update keeps the user on the login screen.
            Assert.IsType<MainActivity>(Host.Run(() => Host.Top));
        }

        [Fact]
        public void VersionCheck_NewerRequiredVersionSendsTheUserToSettings()
        {
            // The seed runs before launch, so these three settings are stored as "true" when the
            // settings screen opens.
            App.Start(db => new[] { GlobalVariables.STR_SETTINGS_SOUND, GlobalVariables.STR_SETTINGS_VIBRATE, GlobalVariables.STR_SETTINGS_UPLOAD }.ToList().ForEach(k => db.SaveConfig(k, "true")));
            // "1" marks the newer version as required, which replaces the login with a route to
            // the settings screen.
            Latest("3.0.0", "1");
            OpenDownload();
            Assert.Contains("(3.0.0) is required", App.Dialog("Update required"));
            Host.Press("Okay");
            App.Wait<MainMenuSettingsActivity>();
            // The settings screen shows the announced version read from the saved config.
            Assert.Equal("Latest version available on playstore: 3.0.0", App.Text(Resource.Id.tvie_update_message));
        }

        [Fact]
        public void VersionCheck_FailureClosesTheLoginAndTheCallerShowsTheError()
        {
            App.Start();
            // A different key on the server makes the version check fail, which the login screen
            // reports with this error code.
            App.Server.Data.Version.Key = "another key";
            OpenDownload();
            Assert.Contains("Unable to check for new update", App.Dialog("Error: MD000013"));
            Host.Press("Okay");
            // After the error the login screen is gone and the activities list is on top again.
            App.Wait<ActivitiesActivity>();

            // Routes the device to a local port the test expects to refuse connections, so the
            // same job now fails on the network.
            Device.LocalRoute.Register("http://127.0.0.1:9/");
            Host.Menu("item_event_download");
            Assert.StartsWith("MD000013: Please check your internet connection.", App.Dialog("Error"));
            // This failure leaves the activities list on top; no login screen opens.
            Assert.IsType<ActivitiesActivity>(Host.Run(() => Host.Top));
        }

        [Fact]
        public void Login_ChecksTheFieldsAndTheCredentialsAndRemembersTheUser()
        {
            // Reaches the login screen through the members update menu item.
            App.Start();
            Host.Tap("ivie_members1");
            App.Wait<MembersActivity>();
            Host.Menu("item_update_members");
            App.Wait<MainActivity>();
            // Fields are checked in order: an empty username is reported before the password is
            // looked at.
            Host.Tap("but_login");
            Assert.Equal("Please enter a username", App.Dialog("No Username"));
            Host.Press("OK");
            Host.TypeText("etex_username", "leader");
            Host.Tap("but_login");
            Assert.Equal("Please enter a password", App.Dialog("No Password"));
            Host.Press("OK");

            App.Login("leader", "wrong");
            Assert.StartsWith("Incorrect username and/or password.", App.Dialog("Error"));
            Host.Press("OK");
            // A rejected login leaves the last username unsaved.
            Assert.Equal("", Config(GlobalVariables.STR_LAST_USERNAME));

            App.Login();
            App.Wait<MembersUpdateArea>();
            Assert.Equal(("leader", "CFC"), (Config(GlobalVariables.STR_LAST_USERNAME), Config(GlobalVariables.STR_LAST_DATABASE)));
            // Only the timestamp's presence is checked, because its value depends on when the test
            // runs.
            Assert.NotEqual("", Config(GlobalVariables.STR_LAST_LOGIN));
        }

        [Fact]
        public void UpdateMembers_OnFirstUseSavesTheUsersAreaAndEndsThePrompt()
        {
            // With the first-use prompt left on, the app opens with a dialog that OK closes before
            // login.
            App.Start(boo_first_use: true);
            Host.Press("OK");
            App.Login();
            App.Wait<MembersUpdateArea>();
            Host.Tap("but_update");
            // The counts come from the server's default data file; a change to that file changes
            // this text.
            App.Until(() => App.Text(Resource.Id.tvie_update_result) == "3 areas, 4 activity types, 32 members and 32 photos saved.");

            var dic_member = App.Db(db => db.GetMembers("Isabel", "CFC")[0]);
            // The stored birthday has its year moved to 2000, as SaveMember does in RuleTests, and
            // the ñ survives the download.
            Assert.Equal(("Peña", "2000-04-16", "Chapter A"), (dic_member["LastName"], dic_member["Birthday"], dic_member["AreaName"]));
            Assert.Equal(4, App.Db(db => db.GetActivityTypes("CFC").Count));
            Assert.Equal(("32", "0"), (Config(GlobalVariables.STR_MEM_CFC_NO), Config(GlobalVariables.STR_IS_FIRST_LOGIN)));
            // Photos live in a separate database, so LDBAccess.ldacc_photos is passed as the
            // database to query.
            Assert.NotNull(App.Db(db => db.GetPhoto("PM-2019-000116"), LDBAccess.ldacc_photos));

            Host.Back();
            App.Wait<MainMenuActivity>();
            Host.Tap("ivie_members1");
            App.Wait<MembersActivity>();
            // The members list counts the 32 saved members.
            Assert.Equal("32 member(s) found", App.Text(Resource.Id.tvie_members_count));

            // Relaunching on the same files folder keeps the saved data, so no prompt may appear:
            // the first-use flag stays "0".
            string str_dir = Host.FilesDir;
            Host.Reset();
            Host.Launch(typeof(SplashScreen).Assembly, str_dir);
            App.Wait<MainMenuActivity>();
            Assert.Null(Host.Run(() => Host.TopDialog));
        }

        [Fact]
        public void DownloadActivity_SavesThePickedActivityWithTheChosenAreaTypeAndNotes()
        {
            App.Start(db =>
            {
                db.SaveArea(new List<Dictionary<string, object>> { App.Area("3", "Sector 1"), App.Area("4", "Chapter A"), App.Area("5", "Chapter B") });
                // Three local activity types; the type spinner reads from these.
                db.SaveActivityType(new[] { "Prayer Meeting", "Teaching", "Retreat" }.Select(t => new Dictionary<string, object> { { "Name", t }, { "MinistryCode", "CFC" } }).ToList());
            });
            OpenDownload();
            App.Login();
            App.Wait<ActivitiesAddFromOGDActivity>();
            // Waits until the three online activities from the server's data fill the spinner.
            App.Until(() => App.Rows(Resource.Id.spi_activity_list) == 3);
            Host.Pick("spi_activity_list", 2);
            // The assertions tie index 1 of the area spinner to "Chapter B" and index 1 of the
            // type spinner to "Teaching", so changing either spinner's order breaks this test.
            Host.Pick("spi_area_select", 1);
            Host.Pick("spi_activity_types", 1);
            Host.TypeText("etex_notes", "Bring tents");
            Host.Tap("but_download");
            Host.Tap("but_done");
            App.Wait<ActivitiesActivity>();

            var dic_saved = App.NewestActivity();
            // Venue keeps the space before the bracket in the online text, and the dates are today
            // plus 14 and 16 days, so the server's data gives them relative to the day of the run.
            Assert.Equal(("Family Retreat", "Camp Site ", DateTime.Today.AddDays(14), DateTime.Today.AddDays(16)), (dic_saved["Name"], dic_saved["Venue"], Convert.ToDateTime(dic_saved["DateStart"]), Convert.ToDateTime(dic_saved["DateEnd"])));
            Assert.Equal(("Chapter B", "Teaching", "Bring tents", "CFC"), (dic_saved["AreaName"], dic_saved["ActivityType"], dic_saved["Notes"], dic_saved["MinistryCode"]));
        }

        /// <summary>Uploads a new activity with a known member and an unknown card checked in.</summary>
        static void OpenUpload(string str_upload_unknown, string str_name)
        {
            App.Start(db =>
            {
                db.SaveConfig(GlobalVariables.STR_SETTINGS_UPLOAD, str_upload_unknown);
                db.SaveMember(new List<Dictionary<string, object>> { App.Member(1) });
                int int_id = App.Activity(db, str_name, DateTime.Today.ToString("yyyy-MM-dd"));
                db.SaveAttendance(int_id, "PM-2019-000101");
                db.SaveAttendance(int_id, "CARD-UNKNOWN");
            });
            App.OpenActivity();
            Host.Tap("but_upload");
            App.Login();
            App.Wait<ActivitiesViewUpload>();
            // Waits for the five choices of the activity spinner before any pick is made.
            App.Until(() => App.Rows(Resource.Id.spi_activity_select) == 5);
        }

        [Fact]
        public void Upload_AsANewActivityInTheChosenAreaLeavesOutUnknownIdsWhenTheSettingIsOff()
        {
            OpenUpload("False", "Youth Night");
            // The area full name shown comes from the server, not from the local Area helper.
            Host.Pick("spi_area_select", 2);
            App.Until(() => App.Text(Resource.Id.tvie_fullname) == "Metro > North District > Sector 1 > Chapter A");
            Host.Tap("but_submit");
            // With the setting "False" the unknown card is left out of the count as well as the
            // upload: 1 of 1 rather than 1 of 2.
            Assert.Contains("1 of 1 row(s) imported.", App.Dialog("Upload result"));
            OGDServer.SiteActivity act = App.Server["partners.example"].Activities.Single(a => a.Name == "Youth Night");
            // Start appears to count days from today: an activity dated today gives 0 here, and
            // tomorrow gives 1 in RuleTests.
            Assert.Equal((0, "Hall", "4"), (act.Start, act.Venue, act.Area));
            Assert.Equal("PM-2019-000101", App.Server["partners.example"].Attendance.Single(a => a.ActivityId == act.Id).MemberId);
        }

        [Fact]
        public void Upload_ReportsOnlineActivitiesThatCannotBeRead()
        {
            App.Start(db => App.Activity(db, "Youth Night", DateTime.Today.ToString("yyyy-MM-dd")));
            // A server activity without start or end dates makes the fetch on the upload screen
            // fail.
            App.Server["partners.example"].Activities.Add(new OGDServer.SiteActivity { Id = "A-7", Name = "Vigil", Type = "Retreat", Venue = "Chapel", Area = "3" });
            App.OpenActivity();
            Host.Tap("but_upload");
            App.Login();
            App.Wait<ActivitiesViewUpload>();
            Assert.EndsWith("An error occured upon fetching areas and activities.", App.Dialog("Error"));
        }

        [Fact]
        public void Upload_OffersToMergeIntoTheSameOnlineActivityAndReportsUnknownIds()

        {
            // The lower-case name still matches the server's "Sector Prayer Meeting", so the app
            // offers to merge into it.
            OpenUpload("True", "sector prayer meeting");
            App.Dialog("A Similar activity found.");
            Host.Press("YES");
            // Answering YES selects that online activity, at position 1 of the spinner.
            App.Until(() => Host.Top.FindViewById<Spinner>(Resource.Id.spi_activity_select).SelectedItemPosition == 1);
            Host.Tap("but_submit");
            string str_log = App.Dialog("Upload result");
            Assert.Contains("Activity: Sector Prayer Meeting (ID 501)", str_log);
            // With the setting "True" the unknown card is sent and the log names it.
            Assert.Contains("Unknown member: CARD-UNKNOWN", str_log);
            Assert.Contains(App.Server["partners.example"].Attendance, a => a.ActivityId == "501" && a.MemberId == "PM-2019-000101");
            Host.Press("OK");
            Host.Tap("but_done");
            // Done returns to the activity's detail screen.
            App.Wait<ActivitiesViewActivity>();
        }
    }
}
