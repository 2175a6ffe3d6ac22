using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Widget;
using BusinessLogic;
using Mobile.Droid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mobile.Tests
{
    /// <summary>
    /// Drives the app on the Android stand-in as a user does, with the device's routing setting
    /// pointing at the membership-site replacement.
    /// </summary>
    static class App
    {
        static readonly Lazy<OGDServer.Server> laz_server = new Lazy<OGDServer.Server>(() =>
        {
            var server = OGDServer.Server.Start(0, OGDServer.Server.DefaultDataFile);
            Device.LocalRoute.Register(server.BaseUrl);
            return server;
        });

        public static OGDServer.Server Server => laz_server.Value;

        /// <summary>Runs a query on the app's database (or another) as the app does, on its UI thread.</summary>
        public static T Db<T>(Func<LocalDataAccess, T> query, LocalDataAccess ldacc = null) => Host.Run(() =>
        {
            ldacc = ldacc ?? LDBAccess.ldacc_database;
            ldacc.OpenConnection();
            try { return query(ldacc); }
            finally { ldacc.CloseConnection(); }
        });

        /// <summary>The newest activity as GetActivity reads it.</summary>
        public static Dictionary<string, object> NewestActivity() => Db(db => db.GetActivity(Convert.ToInt32(db.GetActivities()[0]["ID"])));

        /// <summary>
        /// Starts the app on a fresh data folder whose database the seed fills first, through
        /// the app's LocalDataAccess, and the sites afresh; the first-use prompt is marked done
        /// unless asked for.
        /// </summary>
        public static void Start(Action<LocalDataAccess> seed = null, bool boo_first_use = false)
        {
            Device.LocalRoute.Register(Server.BaseUrl);
            Server.Data = OGDServer.Server.Load(OGDServer.Server.DefaultDataFile);
            Host.WaitIdle(100);
            Host.Reset();
            string str_dir = Directory.CreateTempSubdirectory("app").FullName;
            var ldacc = new LocalDataAccess(Path.Combine(str_dir, GlobalVariables.STR_DATABASE_LOCAL));
            ldacc.OpenConnection();
            if (!boo_first_use) ldacc.SaveConfig(GlobalVariables.STR_IS_FIRST_LOGIN, "0");
            seed?.Invoke(ldacc);
            ldacc.CloseConnection();
            Host.Launch(typeof(SplashScreen).Assembly, str_dir);
            Wait<MainMenuActivity>();
        }

        public static T Wait<T>() where T : Activity
        {
            Assert.True(Host.WaitFor(() => Host.Top is T), "expected " + typeof(T).Name + ", showing " + Host.Run(() => Host.Top)?.GetType().Name);
            Until(() => !Host.Dialogs.Any(d => d is ProgressDialog));
            Assert.Empty(Host.Crashes);
            return (T)Host.Run(() => Host.Top);
        }

        public static void Until(Func<bool> condition) => Assert.True(Host.WaitFor(condition));

        public static string Text(int int_id) => Host.Run(() => Host.Top.FindViewById<TextView>(int_id).Text);

        /// <summary>Waits for the dialog and returns its message.</summary>
        public static string Dialog(string str_title)
        {
            Until(() => Host.TopDialog?.str_title == str_title);
            return Host.Run(() => Host.TopDialog.str_message);
        }

        public static void Toast(string str_text) => Until(() => Host.Toasts.Contains(str_text));

        public static int Rows(int int_id) => Host.Run(() => Host.Top.FindViewById<AdapterView>(int_id).Count);

        /// <summary>Logs in on the login screen once its version check is over.</summary>
        public static void Login(string str_username = "leader", string str_password = "secret1")
        {
            Wait<MainActivity>();
            Host.TypeText("etex_username", str_username);
            Host.TypeText("etex_password", str_password);
            Host.Tap("but_login");
        }

        public static Dictionary<string, object> Area(string str_id, string str_name) =>
            new Dictionary<string, object> { { "AreaID", str_id }, { "Name", str_name }, { "FullName", "Metro > " + str_name }, { "MinistryCode", "CFC" } };

        public static Dictionary<string, object> Member(int int_no, string str_birthday = "1980-01-15", string str_area = "3") => new Dictionary<string, object>
        {
            { "MinistryCode", "CFC" }, { "LastName", "Member" + int_no.ToString("D2") }, { "FirstName", "First" }, { "MiddleName", "M" }, { "NickName", "Nick" },
            { "Birthday", str_birthday }, { "Wedding", "" }, { "MemberID", "PM-2019-" + (100 + int_no).ToString("D6") }, { "RFIDNo", "RF" + int_no.ToString("D4") },
            { "Gender", "M" }, { "ServiceCode", "HH" }, { "AreaFullName", str_area }
        };

        /// <summary>An area and int_count members in it.</summary>
        public static void Members(LocalDataAccess ldacc, int int_count)
        {
            ldacc.SaveArea(new List<Dictionary<string, object>> { Area("3", "Sector 1") });
            ldacc.SaveMember(Enumerable.Range(1, int_count).Select(i => Member(i)).ToList());
        }

        public static int Activity(LocalDataAccess ldacc, string str_name, string str_date = "2026-03-15", string str_multiple = "0", string str_registered = "0") =>
            ldacc.SaveActivity(0, new Dictionary<string, object>
            {
                { "Name", str_name }, { "AreaID", "3" }, { "MinistryID", "1" }, { "DateStart", str_date }, { "DateEnd", str_date }, { "Venue", "Hall" },
                { "Notes", "" }, { "ActivityTypeID", "0" }, { "IsForRegisteredOnly", str_registered }, { "IsForKnownDataOnly", "0" },
                { "HasMultipleAttendance", str_multiple }, { "IsDeleted", "0" }
            });

        /// <summary>Opens the newest activity's detail from the main menu.</summary>
        public static ActivitiesViewActivity OpenActivity(int int_row = 0)
        {
            Host.Tap("ivie_activity1");
            Wait<ActivitiesActivity>();
            Host.Pick("lvie_activities_list", int_row);
            return Wait<ActivitiesViewActivity>();
        }
    }
}
