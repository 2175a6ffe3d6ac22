/*
 * Lets the user create an activity by hand for the ministry stored under STR_LAST_DATABASE.
 * OnCreate reads the areas and activity types from the local database into parallel id and name
 * lists. It fills two spinners from the name lists and sets both dates to today. The save handler
 * checks the name and both dates, then builds the activity dictionary from the text fields, the
 * chosen spinner ids and the switches. It writes the dictionary with SaveActivity; a positive id
 * closes the screen, and any other result shows an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Mobile.Droid.Classes;

namespace Mobile.Droid
{
    /// <summary>
    /// Adds an activity by hand for the last used ministry, with the same fields that
    /// ActivitiesAddFromOGDActivity saves for a downloaded one.
    /// </summary>
    [Activity(Label = "ActivitiesAddActivity", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivitiesAddActivity : Android.Support.V7.App.AppCompatActivity
    {
        #region Variables
        private EditText etex_name, etex_venue, etex_date_start, etex_date_end, etex_notes;
        private Spinner spi_area_select, spi_activity_types;
        private Android.Support.V7.Widget.SwitchCompat swi_isforregistered, swi_isforknowndataonly, swi_isallowedmultipleattendance;
        /// <summary>
        /// These lists stay in step: index i of lis_area_id is the id for the name at index i of
        /// lis_area_name. That is also position i in spi_area_select, because the adapter is built
        /// from the name list.
        /// </summary>
        private List<string> lis_area_id = new List<string>(), lis_area_name = new List<string>();
        /// <summary>
        /// Paired the same way as the area lists, so spinner position i maps to lis_act_type_id[i].
        /// </summary>
        private List<string> lis_act_type_id = new List<string>(), lis_act_type_name = new List<string>();
        /// <summary>
        /// Read from config in OnCreate. It selects which areas and types are loaded and, through
        /// GetMinistryID, becomes the saved MinistryID.
        /// </summary>
        private string str_ministry = "";
        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_activities_add);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = "Add Activity";
            SetSupportActionBar(toolbar);
            toolbar.SetTitleTextColor(Android.Graphics.Color.White);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            etex_name = FindViewById<EditText>(Resource.Id.etex_name);
            etex_venue = FindViewById<EditText>(Resource.Id.etex_venue);
            etex_date_start = FindViewById<EditText>(Resource.Id.etex_date_start);
            etex_date_end = FindViewById<EditText>(Resource.Id.etex_date_end);
            etex_notes = FindViewById<EditText>(Resource.Id.etex_notes);
            spi_area_select = FindViewById<Spinner>(Resource.Id.spi_area_select);
            spi_activity_types = FindViewById<Spinner>(Resource.Id.spi_activity_types);
            swi_isforregistered = FindViewById<Android.Support.V7.Widget.SwitchCompat>(Resource.Id.swi_isforregistered);
            swi_isforknowndataonly = FindViewById<Android.Support.V7.Widget.SwitchCompat>(Resource.Id.swi_isforknowndataonly);
            swi_isallowedmultipleattendance = FindViewById<Android.Support.V7.Widget.SwitchCompat>(Resource.Id.swi_isallowedmultipleattendance);

            FindViewById<Button>(Resource.Id.but_save).Click += But_save_Click;

            // Prefilled in the same yyyy-MM-dd form that the save handler parses, so unchanged
            // dates always pass validation.
            etex_date_start.Text = DateTime.Today.ToString("yyyy-MM-dd");
            etex_date_end.Text = DateTime.Today.ToString("yyyy-MM-dd");

            // The connection is open only for the config read and the two list reads, and it is
            // closed before the adapters are built.
            LDBAccess.ldacc_database.OpenConnection();
            str_ministry = LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_LAST_DATABASE);
            foreach (var item in LDBAccess.ldacc_database.GetAreas(str_ministry))
            {
                lis_area_id.Add(item["AreaID"].ToString());
                lis_area_name.Add(item["Name"].ToString());
            }
            foreach (var item in LDBAccess.ldacc_database.GetActivityTypes(str_ministry))
            {
                lis_act_type_id.Add(item["ID"].ToString());
                lis_act_type_name.Add(item["Name"].ToString());
            }
            LDBAccess.ldacc_database.CloseConnection();

            spi_area_select.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, lis_area_name);
            spi_activity_types.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, lis_act_type_name);
        }

        #region Methods
        private void But_save_Click(object sender, EventArgs e)
        {
            DateTime dt_start, dt_end;
            // The checks run in order, and the first one that fails shows its message and stops
            // the save; a name of only spaces counts as empty.
            if (string.IsNullOrWhiteSpace(etex_name.Text))
            {
                GlobalFunctions.MessageBox("No name", "Please enter the activity's name.", this);
            }
            else if (!DateTime.TryParseExact(etex_date_start.Text.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_start)
                || !DateTime.TryParseExact(etex_date_end.Text.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_end))
            {
                // Reached when either date is not in exact yyyy-MM-dd form under the invariant
                // culture, such as a slash-separated date or one with a time part. Because of the
                // ||, the end date is parsed only after the start date succeeds.
                GlobalFunctions.MessageBox("Invalid date", "Please enter the dates as yyyy-MM-dd, e.g. 2024-03-15.", this);
            }
            else
            {
                // The same keys as a downloaded activity; no area or type saves as 0.
                Dictionary<string, object> dic_activity_data = new Dictionary<string, object>();
                dic_activity_data["Name"] = etex_name.Text.Trim();
                // With an empty spinner, SelectedItemPosition is -1 and ElementAtOrDefault returns
                // null, so the ?? stores "0". With three areas and the second one chosen, position
                // 1 gives lis_area_id[1].
                dic_activity_data["AreaID"] = lis_area_id.ElementAtOrDefault(spi_area_select.SelectedItemPosition) ?? "0";
                dic_activity_data["MinistryID"] = LDBAccess.GetMinistryID(str_ministry);
                // Re-formatted from the parsed value, so the stored text is always the canonical
                // yyyy-MM-dd form of what was typed.
                dic_activity_data["DateStart"] = dt_start.ToString("yyyy-MM-dd");
                dic_activity_data["DateEnd"] = dt_end.ToString("yyyy-MM-dd");
                // Venue and notes are stored untrimmed and may be empty.
                dic_activity_data["Venue"] = etex_venue.Text;
                dic_activity_data["Notes"] = etex_notes.Text;
                dic_activity_data["ActivityTypeID"] = lis_act_type_id.ElementAtOrDefault(spi_activity_types.SelectedItemPosition) ?? "0";
                // Convert.ToInt32 turns the switch state into 1 or 0, which is saved as the string
                // "1" or "0"; the next two lines do the same.
                dic_activity_data["IsForRegisteredOnly"] = Convert.ToInt32(swi_isforregistered.Checked).ToString();
                dic_activity_data["IsForKnownDataOnly"] = Convert.ToInt32(swi_isforknowndataonly.Checked).ToString();
                dic_activity_data["HasMultipleAttendance"] = Convert.ToInt32(swi_isallowedmultipleattendance.Checked).ToString();
                dic_activity_data["IsDeleted"] = "0";

                LDBAccess.ldacc_database.OpenConnection();
                // The returned id decides the outcome below: only a value greater than 0 counts as
                // saved.
                int int_activity_id = LDBAccess.ldacc_database.SaveActivity(0, dic_activity_data);
                LDBAccess.ldacc_database.CloseConnection();

                if (int_activity_id > 0)
                {
                    // Closing the screen returns to whichever screen opened it.
                    Finish();
                }
                else
                {
                    // 11.ToString("D6") pads the code to six digits, giving "000011" after the
                    // shared prefix.
                    GlobalFunctions.MessageBox("Error", GlobalVariables.STR_EXCEPTION_PREFIX_ANDROID + 11.ToString("D6") + ": Cannot save the activity.", this);
                }
            }
        }
        #endregion

        #region Menu
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            // Returns true for every item, handled or not; only the Up arrow acts, and it goes
            // back as the back key does.
            return true;
        }
        #endregion
    }
}
