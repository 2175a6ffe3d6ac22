/*
 * Shows activities fetched from OGD, lets the user pick one and complete its details, and saves
 * the result as an activity in the local database. OnCreate reads the ministry code from the
 * intent and starts a background thread that downloads the activity list and fills the activity
 * spinner. Meanwhile, on the UI thread, it loads activity types and areas from the local database
 * into their spinners. Picking an activity copies its name, venue, dates and ministry ID into
 * dic_activity_data. The download button then adds the area, type, notes and switch values and
 * saves that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Content;
using Android.Util;

using Mobile.Droid.Classes;

namespace Mobile.Droid
{
    [Android.App.Activity(
        Label = "ActivitiesAddFromOGDActivity",
        Theme = "@style/IndigoMaterial.NoActionBar",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivitiesAddFromOGDActivity : Android.Support.V7.App.AppCompatActivity
    {
        Button but_download, but_done;
        /// <summary>
        /// One dictionary per OGD activity; the keys read here are Name, Venue, Start_Date and
        /// End_Date. The selection handler uses spinner positions as indexes into this list.
        /// </summary>
        private List<Dictionary<string, object>> lis_activities = new List<Dictionary<string, object>>();
        private List<string> lis_activity_names = new List<string>();

        TextView tvie_start_date, tvie_venue;

        Spinner spi_activity_list, spi_area_select, spi_activity_types;

        Android.Support.V7.Widget.SwitchCompat swi_isforregistered, swi_isforknowndataonly, swi_isallowedmultipleattendance;

        ViewFlipper vfli_filpper;

        EditText etex_notes;

        Android.App.ProgressDialog dia_dialog;
        /// <summary>
        /// Activity record handed to SaveActivity. The selection handler fills it first, and the
        /// download button completes it.
        /// </summary>
        Dictionary<string, object> dic_activity_data = new Dictionary<string, object>();

        Android.Widget.ArrayAdapter aada_adapter;

        /// <summary>
        /// Parallel lists: the id and name at the same index describe one item. The name lists back
        /// the spinners, so a spinner's selected position picks the matching id.
        /// </summary>
        List<string> lis_act_type_id = new List<string>(),
                     lis_act_type_name = new List<string>(),
                     lis_area_id = new List<string>(),
                     lis_area_name = new List<string>();

        /// <summary>
        /// Ministry code from the intent extra "code", or the fallback text when the extra is
        /// absent. It is passed to the activity type, area and ministry ID lookups.
        /// </summary>
        private string str_ministry = "";

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.str_ministry = this.Intent.GetStringExtra("code") ?? "Data is not available";

            this.SetContentView(Resource.Layout.ActivitiesAddFromOGDActivity);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.Toolbar);
            toolbar.Title = "Download Activity";

            SetSupportActionBar(toolbar);

            toolbar.SetTitleTextColor(Android.Graphics.Color.White);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            //**********VIEWS INITIALIZATION**********//
            but_download = (Button)FindViewById(Resource.Id.but_download);
            but_done = (Button)FindViewById(Resource.Id.but_done);

            tvie_venue = (TextView)FindViewById(Resource.Id.tvie_venue);
            tvie_start_date = (TextView)FindViewById(Resource.Id.tvie_start_date);

            spi_activity_list = (Spinner)FindViewById(Resource.Id.spi_activity_list);

            vfli_filpper = (ViewFlipper)FindViewById(Resource.Id.vfli_filpper);
            spi_area_select = (Spinner)FindViewById(Resource.Id.spi_area_select);
            spi_activity_types = (Spinner)FindViewById(Resource.Id.spi_activity_types);
            etex_notes = (EditText)FindViewById(Resource.Id.etex_notes);

            swi_isforregistered = (Android.Support.V7.Widget.SwitchCompat)FindViewById(Resource.Id.swi_isforregistered);
            swi_isforknowndataonly = (Android.Support.V7.Widget.SwitchCompat)FindViewById(Resource.Id.swi_isforknowndataonly);
            swi_isallowedmultipleattendance = (Android.Support.V7.Widget.SwitchCompat)FindViewById(Resource.Id.swi_isallowedmultipleattendance);
            //**********END OF VIEWS INITIALIZATION**********//

            //**********EVENT HANDLERS**********//
            but_download.Click += But_download_Click;
            but_done.Click += But_done_Click;

            spi_activity_list.ItemSelected += Spi_activity_list_ItemSelected;
            //**********END OF EVENT HANDLERS**********//

            dia_dialog = Android.App.ProgressDialog.Show(this, "Fetching activities", "Please wait...", true);
            // The OGD call runs off the UI thread, so every view change inside goes through
            // RunOnUiThread.
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    // If this throws, lis_activities keeps its empty initial value, so the
                    // empty-list check below also shows its dialog.
                    this.lis_activities = ExtraFunctions.SplitOGDActivities(OGDAccess.ogddacc_access.GetActivities());
                }
                catch (Exception exc)
                {
                    this.RunOnUiThread(() =>
                    {
                        Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                        builder.SetTitle("No current or future activities.")
                            .SetMessage(GlobalVariables.STR_EXCEPTION_PREFIX_ANDROID + 16.ToString("D6") + ": Please check your activity list from OGD (Database), or please check your internet connection." + exc.Message)
                            .SetCancelable(false)
                            .SetNeutralButton("Okay", (object e, DialogClickEventArgs s) =>
                            {
                                this.Finish();
                            })
                            .Show();
                    });
                }

                foreach (Dictionary<string, object> item in lis_activities)
                {
                    try
                    {
                        // Items with no usable Name are skipped silently.
                        this.lis_activity_names.Add(item["Name"].ToString());
                    }
                    catch (Exception) { }
                }

                this.RunOnUiThread(() =>
                {
                    // The adapter is created on the UI thread because the spinner may only be
                    // touched there.
                    this.aada_adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, this.lis_activity_names);
                    this.spi_activity_list.Adapter = this.aada_adapter;
                });
                this.dia_dialog.Dismiss();

                // Both buttons of this dialog and the error dialog above call Finish, so no
                // activities means the screen closes.
                if (lis_activities.Count == 0)
                {
                    this.RunOnUiThread(() =>
                    {
                        Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                        builder.SetTitle("No result.")
                            .SetMessage("Failed to download activities from the OGD. Please try again.")
                            .SetCancelable(false)
                            .SetNeutralButton("Okay", (object e, DialogClickEventArgs s) =>
                            {
                                this.Finish();
                            })
                            .Show();
                    });
                }
            })).Start();

            // Runs on the UI thread at the same time as the fetch thread, and reads from the local
            // database rather than OGD.
            LoadActivityTypes(str_ministry);
            this.aada_adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, this.lis_act_type_name);
            this.spi_activity_types.Adapter = this.aada_adapter;

            LoadArea("");
            this.aada_adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, this.lis_area_name);
            this.spi_area_select.Adapter = this.aada_adapter;
        }

        /// <summary>
        /// Rebuilds dic_activity_data from the chosen activity. The Clear is needed because Add
        /// throws on keys left over from an earlier selection.
        /// </summary>
        private void Spi_activity_list_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                this.dic_activity_data.Clear();
                this.tvie_venue.Text = this.lis_activities[e.Position]["Venue"].ToString();
                // Shows the dates as an MM-dd-yyyy range, while the saved copies below use
                // yyyy-MM-dd.
                this.tvie_start_date.Text = Convert.ToDateTime(this.lis_activities[e.Position]["Start_Date"]).ToString("MM-dd-yyyy") + " - " + Convert.ToDateTime(this.lis_activities[e.Position]["End_Date"]).ToString("MM-dd-yyyy");

                this.dic_activity_data.Add("Name", this.lis_activities[e.Position]["Name"].ToString());
                this.dic_activity_data.Add("MinistryID", LDBAccess.GetMinistryID(this.str_ministry));
                this.dic_activity_data.Add("DateStart", Convert.ToDateTime(this.lis_activities[e.Position]["Start_Date"].ToString()).ToString("yyyy-MM-dd"));
                this.dic_activity_data.Add("DateEnd", Convert.ToDateTime(this.lis_activities[e.Position]["End_Date"].ToString()).ToString("yyyy-MM-dd"));
                this.dic_activity_data.Add("Venue", this.lis_activities[e.Position]["Venue"].ToString());
            }
            catch (Exception)
            {
                // A missing key or an unparsable date ends up here. Fields added before the
                // failure stay in dic_activity_data, and the user can still enter the rest by
                // hand.
                Mobile.Droid.Classes.GlobalFunctions.MessageBox("Incomplete information", "The application failed to load the all the information automatically, you can set other information manually.", this);
            }
        }

        private void But_done_Click(object sender, EventArgs e)
        {
            // Closes the screen without saving anything more.
            this.vfli_filpper.ShowNext();
            this.Finish();
        }

        private void But_download_Click(object sender, EventArgs e)
        {
            // Moves the flipper forward before saving. On success it advances once more, and on
            // failure ShowPrevious returns to this page.
            this.vfli_filpper.ShowNext();

            // Assigned by indexer rather than Add, so pressing the button again overwrites these
            // keys instead of throwing on a duplicate key. The area, type and notes are read as they
            // stand now, after the user has chosen them.
            this.dic_activity_data["AreaID"] = this.lis_area_id[this.spi_area_select.SelectedItemPosition];
            this.dic_activity_data["ActivityTypeID"] = this.lis_act_type_id[this.spi_activity_types.SelectedItemPosition];
            this.dic_activity_data["Notes"] = this.etex_notes.Text;
            // Convert.ToInt32 turns a checked switch into 1 and an unchecked one into 0, stored as
            // the strings "1" and "0".
            this.dic_activity_data["IsForRegisteredOnly"] = Convert.ToInt32(this.swi_isforregistered.Checked).ToString();
            this.dic_activity_data["IsForKnownDataOnly"] = Convert.ToInt32(this.swi_isforknowndataonly.Checked).ToString();
            this.dic_activity_data["HasMultipleAttendance"] = Convert.ToInt32(this.swi_isallowedmultipleattendance.Checked).ToString();
            this.dic_activity_data["IsDeleted"] = "0";

            // The connection is opened just for this save and closed after either branch.
            LDBAccess.ldacc_database.OpenConnection();
            // SaveActivity is called with 0 as its first argument, and a result above zero counts
            // as success.
            if (LDBAccess.ldacc_database.SaveActivity(0, this.dic_activity_data) > 0)
            {
                this.vfli_filpper.ShowNext();
            }
            else
            {
                Mobile.Droid.Classes.GlobalFunctions.MessageBox("Error", GlobalVariables.STR_EXCEPTION_PREFIX_ANDROID + 11.ToString("D6") + ": Cannot save the activity. There must be some incorrect values from the activity details.", this);
                this.vfli_filpper.ShowPrevious();
            }
            LDBAccess.ldacc_database.CloseConnection();
        }

        /// <summary>
        /// Clears and refills the type id and name lists from the local database, filtered by the
        /// given ministry code.
        /// </summary>
        private void LoadActivityTypes(string str_ministry = null)
        {
            LDBAccess.ldacc_database.OpenConnection();
            var lis_act_type = LDBAccess.ldacc_database.GetActivityTypes(str_ministry);
            LDBAccess.ldacc_database.CloseConnection();

            this.lis_act_type_id.Clear();
            this.lis_act_type_name.Clear();

            foreach (var item in lis_act_type)
            {
                this.lis_act_type_id.Add(item["ID"].ToString());
                this.lis_act_type_name.Add(item["Name"].ToString());
            }

            // With no types the screen can't build an activity, so a dialog tells the user to
            // update the members list and then closes the screen.
            if (lis_act_type.Count == 0)
            {
                DialogWithFinish("No activity types", "Please update your members list first. ", false);
            }
        }

        /// <summary>
        /// Queries areas with the field str_ministry, whatever argument is passed. It appends
        /// without clearing and is called once, from OnCreate, so the lists start empty.
        /// </summary>
        private void LoadArea(string str_ministry_id = "")
        {
            LDBAccess.ldacc_database.OpenConnection();
            List<Dictionary<string, object>> lis_info = LDBAccess.ldacc_database.GetAreas(this.str_ministry);

            LDBAccess.ldacc_database.CloseConnection();

            foreach (var item in lis_info)
            {
                this.lis_area_id.Add(item["AreaID"].ToString());
                this.lis_area_name.Add(item["Name"].ToString());
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow, enabled in OnCreate, behaves like the back button.
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Non-cancelable dialog whose Okay button always finishes this activity, first opening the
        /// settings screen when boo_open_settings is true. The only caller here passes false.
        /// </summary>
        private void DialogWithFinish(string str_title, string str_message, bool boo_open_settings = false)
        {
            Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle(str_title)
                .SetMessage(str_message)
                .SetCancelable(false)
                .SetNeutralButton("Okay", (object e, DialogClickEventArgs s) =>
                {
                    if (boo_open_settings)
                    {
                        Intent intent = new Intent(this, typeof(MainMenuSettingsActivity));
                        StartActivity(intent);
                        Finish();
                    }
                    else
                    {
                        Finish();
                    }
                })
                .Create();
            builder.Show();
        }
    }
}
