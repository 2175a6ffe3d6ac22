/*
 * Tests the rules beneath the jobs: LocalDataAccess on fresh SQLite files, ExtraFunctions' reading
 * of online activity text, and OGDDataAccess and VersionControlAccess against the server App.Start
 * launches. NewDatabase hands each test its own file with an open connection, and InCulture sets
 * the thread's culture around one call to check that dates and numbers are read and written the
 * same under other cultures. The online classes report failures as ArgumentException with a code
 * string in ParamName, which the tests compare. Tests using App.Start also reset and relaunch the
 * app, so they share its server and routing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BusinessLogic;
using Mono.Data.Sqlite;
using Xunit;

namespace Mobile.Tests
{
    /// <summary>The rules the jobs rest on: local data, activity parsing and the online calls.</summary>
    public class RuleTests
    {
        static LocalDataAccess NewDatabase(string str_file = null)
        {
            // A new temporary folder on each call keeps tests from sharing a database; passing a
            // path lets a test open the same file a second way.
            var ldacc = new LocalDataAccess(str_file ?? Path.Combine(Directory.CreateTempSubdirectory("db").FullName, "data.db"));
            ldacc.OpenConnection();
            return ldacc;
        }

        /// <summary>Runs the call as on a device set to the culture.</summary>
        static T InCulture<T>(string str_culture, Func<T> func)
        {
            // CurrentCulture is per thread, so restoring it in finally keeps a failing call from
            // changing the culture for later tests.
            var cul_device = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(str_culture);
            try { return func(); }
            finally { System.Globalization.CultureInfo.CurrentCulture = cul_device; }
        }

        [Fact]
        public void GetMembers_PagesByNameTheMembersThatGetMembersCountCounts()
        {
            LocalDataAccess ldacc = NewDatabase();
            // Thirty members in area "3" plus one whose area "9" was never saved, 31 in all.
            App.Members(ldacc, 30);
            ldacc.SaveMember(new List<Dictionary<string, object>> { App.Member(31, str_area: "9") });

            // Pages of 12 from 31 members give 12, 12 and 7 rows, and page index 1 begins with the
            // 13th last name, Member13; the two-digit padding makes name order match number order.
            var lis_pages = Enumerable.Range(0, 3).Select(p => ldacc.GetMembers("", "", "", "", 12, p)).ToList();
            Assert.Equal(new[] { 12, 12, 7 }, lis_pages.Select(p => p.Count));
            Assert.Equal(ldacc.GetMembersCount(), lis_pages.Sum(p => p.Count));
            Assert.Equal("Member13", lis_pages[1][0]["LastName"]);
            // The member in the unsaved area comes last, at index 6 of page 2, and has no area
            // name.
            Assert.Equal(("Sector 1", DBNull.Value), (lis_pages[0][0]["AreaName"], lis_pages[2][6]["AreaName"]));

            foreach (var (str_search, str_area) in new[] { ("first member2", ""), ("RF0005", ""), ("PM-2019-000107", ""), ("sector", ""), ("", "Sector") })
            {
                // For each search, the count and a large enough page must agree, so both methods
                // filter the same way.
                Assert.Equal(ldacc.GetMembersCount(str_search, "CFC", "HH", str_area), ldacc.GetMembers(str_search, "CFC", "HH", str_area, 100, 0).Count);
            }
            // Ten matches: the first name followed by last names Member20 to Member29 are the only
            // ones starting "first member2".
            Assert.Equal(10, ldacc.GetMembersCount("first member2"));
            // Every member has ministry code CFC, so "HOLD" in that position matches none.
            Assert.Empty(ldacc.GetMembers("", "HOLD"));
        }

        [Fact]
        public void SaveAttendance_StoresAMemberNumberAsMemberIdAndAnythingElseAsRfid()
        {
            LocalDataAccess ldacc = NewDatabase();
            Assert.True(ldacc.SaveAttendance(1, "SMM-2021-000001") > 0);
            Assert.True(ldacc.SaveAttendance(1, "0004512301") > 0);
            // An empty id is refused with -1 and stores no row.
            Assert.Equal(-1, ldacc.SaveAttendance(1, ""));

            var lis_rows = ldacc.GetAttendance(1).OrderBy(r => r["ActivityAttendanceID"]).ToList();
            // A value shaped like a member number goes to MemberID and leaves RFIDNo null.
            Assert.Equal(("SMM-2021-000001", DBNull.Value), (lis_rows[0]["MemberID"], lis_rows[0]["RFIDNo"]));
            Assert.Equal((DBNull.Value, "0004512301"), (lis_rows[1]["MemberID"], lis_rows[1]["RFIDNo"]));
        }

        [Fact]
        public void GetAttendeesCount_CountsAPersonOnceWhetherCheckedInByNumberOrCard()
        {
            LocalDataAccess ldacc = NewDatabase();
            App.Members(ldacc, 2);
            ldacc.SaveAttendance(7, "PM-2019-000101");
            ldacc.SaveAttendance(7, "PM-2019-000101");
            // RF0001 is member 1's card, so together with two check-ins by member 1's number it
            // still counts as one person.
            ldacc.SaveAttendance(7, "RF0001");
            Assert.Equal(1, ldacc.GetAttendeesCount(7));
            ldacc.SaveAttendance(7, "RF0002");
            ldacc.SaveAttendance(7, "UNKNOWN-CARD");
            // RF0002 adds member 2, while a card no member has adds no one: two in all.
            Assert.Equal(2, ldacc.GetAttendeesCount(7));
            Assert.Equal(0, ldacc.GetAttendeesCount(7, "HOLD"));
        }

        [Fact]
        public void SaveMember_MovesDatesToYear2000AndFindsTheAreaById()
        {
            LocalDataAccess ldacc = NewDatabase();
            // Saves the area first so the member's AreaFullName "3" can be found by id.
            App.Members(ldacc, 1);
            var dic_member = App.Member(1, "1985-03-14");
            dic_member["Wedding"] = "2010-06-20";
            dic_member["LastName"] = "Peña";
            // Saving again with member 1's number replaces the row, so the count stays 1.
            Assert.True(ldacc.SaveMember(new List<Dictionary<string, object>> { dic_member }));

            var dic_saved = ldacc.GetMembers("PM-2019-000101")[0];
            // Both dates keep month and day but move to 2000: 1985-03-14 becomes 2000-03-14.
            Assert.Equal(("2000-03-14", "2000-06-20", "Sector 1", "Peña"), (dic_saved["Birthday"], dic_saved["Wedding"], dic_saved["AreaName"], dic_saved["LastName"]));
            Assert.Equal(1, ldacc.GetMembersCount());
            // A birthday that is not a full date makes the whole save return false.
            Assert.False(ldacc.SaveMember(new List<Dictionary<string, object>> { App.Member(2, "85") }));
        }

        [Fact]
        public void SaveActivity_ReportsAWriteTheDatabaseRefuses()
        {
            string str_file = Path.Combine(Directory.CreateTempSubdirectory("db").FullName, "data.db");
            LocalDataAccess ldacc = NewDatabase(str_file);
            using (var scon = new SqliteConnection("Data Source=" + str_file))
            {
                scon.Open();
                // A second connection adds a trigger that aborts every insert into Activity; it is
                // disposed before SaveActivity runs.
                new SqliteCommand("CREATE TRIGGER Refuse BEFORE INSERT ON Activity BEGIN SELECT RAISE(ABORT, 'refused'); END", scon).ExecuteNonQuery();
            }
            // The refused insert comes back as -1 and leaves no row behind.
            Assert.Equal(-1, App.Activity(ldacc, "Refused"));
            Assert.Empty(ldacc.GetActivities());
        }

        /// <summary>
        /// Builds an online activity row as the parsers read it: id, display text and ministry
        /// code.
        /// </summary>
        static Dictionary<string, object> Online(string str_text, int int_id = 1) =>
            new Dictionary<string, object> { { "OGDActivityID", int_id.ToString() }, { "Text", str_text }, { "MinistryCode", "CFC" } };

        /// <summary>
        /// Formats a date relative to today as month/day/year under the invariant culture, the form
        /// the parsers read.
        /// </summary>
        static string Day(int int_days) => DateTime.Today.AddDays(int_days).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

        [Fact]
        public void SplitOGDActivities_KeepsCurrentAndFutureActivitiesThatParse()
        {
            // Rows are named at venue with dates in brackets: the row without " at " and the one
            // that ended five days ago are dropped, while today's is kept.
            var lis_result = ExtraFunctions.SplitOGDActivities(new List<Dictionary<string, object>>
            {
                Online("Prayer Meeting at Main Hall (" + Day(2) + " - " + Day(3) + ")", 7),
                Online("No venue here (" + Day(2) + " - " + Day(3) + ")"),
                Online("Assembly at Gym (" + Day(-5) + " - " + Day(-5) + ")"),
                Online("Today at Room 1 (" + Day(0) + " - " + Day(0) + ")")
            });
            Assert.Equal(new[] { "Prayer Meeting", "Today" }, lis_result.Select(a => a["Name"]));
            // The id comes back as the number 7, and the venue keeps the space before the bracket.
            Assert.Equal(("Main Hall ", DateTime.Today.AddDays(2), DateTime.Today.AddDays(3), 7, "CFC"),
                (lis_result[0]["Venue"], lis_result[0]["Start_Date"], lis_result[0]["End_Date"], lis_result[0]["OGDActivityID"], lis_result[0]["MinistryCode"]));
        }

        [Fact]
        public void ParseOGDActivities_KeepsEveryActivityAndTheTextOfOnesThatDoNotParse()
        {
            var lis_result = ExtraFunctions.ParseOGDActivities(new List<Dictionary<string, object>>
            {
                Online("Assembly at Gym (" + Day(-5) + " - " + Day(-4) + ")"),
                Online("Free text entry")
            });
            // Unlike SplitOGDActivities, a past activity is kept here.
            Assert.Equal(("Assembly", "Gym ", DateTime.Today.AddDays(-5)), (lis_result[0]["Name"], lis_result[0]["Venue"], lis_result[0]["Start_Date"]));
            // Text that does not parse becomes the name, with "N/A" as the venue.
            Assert.Equal(("Free text entry", "N/A"), (lis_result[1]["Name"], lis_result[1]["Venue"]));
        }

        static OGDDataAccess LoggedIn()
        {
            // Starting the app registers the server's address on the device, which the online
            // calls then use.
            App.Start();
            var ogd = new OGDDataAccess("https://partners.example", "CFC");
            // Login returns 1 on success.
            Assert.Equal(1, ogd.Login("leader", "secret1"));
            return ogd;
        }

        [Fact]
        public void OGDDataAccess_ReportsCredentialsNetworkAndUnexpectedPagesByCode()
        {
            App.Start();
            // A wrong password gives code "2".
            Assert.Equal("2", Assert.Throws<ArgumentException>(() => new OGDDataAccess("https://partners.example/", "CFC").Login("leader", "bad")).ParamName);
            // Fetching members without logging in gives code "0".
            Assert.Equal("0", Assert.Throws<ArgumentException>(() => new OGDDataAccess("https://partners.example/", "CFC").GetMembers()).ParamName);
            Device.LocalRoute.Register("http://127.0.0.1:9/");
            // With the device routed to a port that refuses connections, login gives code "3".
            Assert.Equal("3", Assert.Throws<ArgumentException>(() => new OGDDataAccess("https://partners.example/", "CFC").Login("leader", "secret1")).ParamName);
        }

        [Fact]
        public void OGDDataAccess_GetMembersConvertsTheExportsDatesAndLatin1Names()
        {
            OGDDataAccess ogd = LoggedIn();
            // ar-SA's default calendar is not Gregorian, so this checks that the exported dates
            // are not read by the device's culture.
            var lis_members = InCulture("ar-SA", ogd.GetMembers);
            Assert.Equal(32, lis_members.Count);
            var dic_abad = lis_members.Single(m => m["MemberID"] == "PM-2019-000101");
            // GetMembers keeps the real birth year; only SaveMember moves dates to 2000. The
            // accented first name comes through as sent.
            Assert.Equal(("Abad", "José", "1960-01-01", "2000-01-01", "3"), ((string)dic_abad["LastName"], (string)dic_abad["FirstName"], (string)dic_abad["Birthday"], (string)dic_abad["Wedding"], (string)dic_abad["AreaFullName"]));
            // An empty wedding date stays "".
            Assert.Equal("", lis_members.Single(m => m["LastName"] == "Peña")["Wedding"]);
        }

        [Fact]
        public void OGDDataAccess_SaveAttendanceSendsTheActivityAndOnlyKnownRowsWhenAsked()
        {
            OGDDataAccess ogd = LoggedIn();
            var dic_activity = new Dictionary<string, object> { { "Name", "Night, *Vigil*" }, { "ActivityType", "Prayer Meeting" }, { "DateStart", DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") }, { "DateEnd", DateTime.Today.AddDays(2).ToString("yyyy-MM-dd") }, { "Venue", "Chapel" } };
            Dictionary<string, object> Row(string str_member, string str_rfid, string str_last) => new Dictionary<string, object>
            {
                { "MemberID", str_member }, { "RFIDNo", str_rfid }, { "LastName", str_last }, { "FirstName", "F" }, { "MiddleName", "" }, { "NickName", "" },
                { "DateCreated", "2026-12-01 08:00:00" }, { "ServiceCode", "HH" }, { "AreaFullName", "Metro > Sector 1" }
            };
            // Three rows: one by member number, one by the card of a known member, and one unknown
            // card.
            var lis_rows = new List<Dictionary<string, object>> { Row("PM-2019-000102", "", "Bautista"), Row("", "0004512303", "Castillo"), Row("", "UNKNOWN", "") };

            string str_log = "";
            // The last argument true sends only rows the server knows; under de-DE the formatting
            // must still be understood by the server.
            Assert.True(InCulture("de-DE", () => ogd.SaveAttendance(dic_activity, lis_rows, ref str_log, 0, 0, true)));

            Assert.EndsWith("2 of 2 row(s) imported.", str_log);
            // The comma becomes "|" and each asterisk a space, so "Night, *Vigil*" is stored as
            // "Night|  Vigil ".
            OGDServer.SiteActivity act = App.Server["partners.example"].Activities.Single(a => a.Name == "Night|  Vigil ");
            // The dates arrive as days from today: tomorrow is 1 and the day after is 2.
            Assert.Equal(("Prayer Meeting", 1, 2, "Chapel", "3"), (act.Type, act.Start, act.End, act.Venue, act.Area));
            var lis_stored = App.Server["partners.example"].Attendance.Where(a => a.ActivityId == act.Id).ToList();
            Assert.Equal(new[] { ("PM-2019-000102", ""), ("", "0004512303") }, lis_stored.Select(a => (a.MemberId, a.Rfid)));
            // The row's DateCreated is sent as the check-in time.
            Assert.Equal("2026-12-01 08:00:00", lis_stored[0].Timestamp);

            // Passing the created activity's id adds to it instead of creating another; false
            // sends every row, so the unknown card is reported and the count becomes 2 of 3.
            Assert.True(ogd.SaveAttendance(dic_activity, lis_rows, ref str_log, 0, int.Parse(act.Id), false));
            Assert.Contains("Unknown member: UNKNOWN", str_log);
            Assert.EndsWith("2 of 3 row(s) imported.", str_log);
        }

        [Fact]
        public void VersionControlAccess_ReportsNetworkAndUnreadableRepliesByCode()
        {
            App.Start();
            var vercon = new VersionControlAccess(GlobalVariables.STR_ANDROID_PLATFORM_ID, GlobalVariables.STR_ANDROID_API_KEY, GlobalVariables.STR_ANDROID_CLIENT_SECRET);
            // The app's own platform id and keys get the server's latest version.
            Assert.Equal("2.0.0", vercon.GetLatestVersion()["fullversion"].ToString());
            // Wrong keys return a reply with an "error" key rather than throwing.
            Assert.True(new VersionControlAccess("1", "wrong", "key").GetLatestVersion().ContainsKey("error"));

            // Routing to a partner site page gives a reply that is not a version answer, which is
            // code "0".
            Device.LocalRoute.Register(App.Server.BaseUrl + "partners.example/");
            Assert.Equal("0", Assert.Throws<ArgumentException>(() => vercon.GetLatestVersion()).ParamName);
            Device.LocalRoute.Register("http://127.0.0.1:9/");
            // A port that refuses connections gives code "3".
            Assert.Equal("3", Assert.Throws<ArgumentException>(() => vercon.GetLatestVersion()).ParamName);
        }
    }
}
