/*
 * Uploads the local attendance of the activity in GlobalVariables.int_activity_id to the online
 * service behind OGDAccess. On open it reads the local activity and an upload setting. A
 * background thread fetches the user's online areas and activities into index-aligned lists behind
 * two spinners. It then offers to preselect an online activity whose name and dates match the
 * local one. Submit sends the local attendance with the chosen area and activity ids, moving the
 * ViewFlipper forward to a progress view and, on success, once more.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;
using Mobile.Droid.Classes;

namespace Mobile.Droid
{
	[Activity(Label = "ActivitiesViewUpload", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class ActivitiesViewUpload : Android.Support.V7.App.AppCompatActivity
    {
        private TextView tvie_message;
        private TextView tvie_status;
        private TextView tvie_sub_status;
        private TextView tvie_fullname;
        private ViewFlipper vfli_flipper;
        private Button but_done;
        private Button but_submit;
        private Spinner spi_area_select;
        private Spinner spi_activity_select;
        private List<Dictionary<string, object>> lis_filtered_attendance;
        private ProgressDialog pdia_dialog;
        /// <summary>
        /// The three area lists are index-aligned with the area spinner, and the activity id and
        /// name lists with the activity spinner; index 0 of each holds the placeholder entry with
        /// id 0.
        /// </summary>
        private List<string> lis_area_name = new List<string>();
        private List<string> lis_area_full_name = new List<string>();
        private List<int> lis_area_id = new List<int>();
        private List<string> lis_activity_name = new List<string>();
        private List<int> lis_activity_id = new List<int>();
        private List<Dictionary<string,object>> lis_activities = new List<Dictionary<string,object>>();
        /// <summary>
        /// Defaults to true unless the stored setting parses; SaveAttendance receives the negation.
        /// </summary>
        private bool boo_upload_unknownid = true;
        private Dictionary<string, object> dic_activity = new Dictionary<string, object>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.activity_upload);

            //toolbar
            var tool = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.tool);
			tool.Title = "Upload Activity";
            SetSupportActionBar(tool);
            tool.SetTitleTextColor(Color.White);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Runs before the views are bound, so the flag is set before any upload can start.
            GetSettingsConfig();

			//declarations here
			tvie_message = FindViewById<TextView>(Resource.Id.tvie_message);
            tvie_status = FindViewById<TextView>(Resource.Id.tvie_status);
            tvie_sub_status = FindViewById<TextView>(Resource.Id.tvie_sub_status);
            tvie_fullname = FindViewById<TextView>(Resource.Id.tvie_fullname);
            vfli_flipper = FindViewById<ViewFlipper>(Resource.Id.vfli_flipper);
            but_done = FindViewById<Button>(Resource.Id.but_done);
            but_submit = FindViewById<Button>(Resource.Id.but_submit);
            spi_activity_select = FindViewById<Spinner>(Resource.Id.spi_activity_select);
            spi_area_select = FindViewById<Spinner>(Resource.Id.spi_area_select);

			//events here
            but_done.Click += delegate
            {
                Finish();
            };
            but_submit.Click += but_submit_Click;
            spi_area_select.ItemSelected += spi_area_select_ItemSelected;

			LDBAccess.ldacc_database.OpenConnection();
            dic_activity = LDBAccess.ldacc_database.GetActivity(GlobalVariables.int_activity_id);
            LDBAccess.ldacc_database.CloseConnection();
            tvie_message.Text = "You are about to upload the '"+dic_activity["Name"].ToString()+"'";

            // Puts "New..." (id 0) at position 0, so that the online activities appended later sit
            // from position 1 onward.
            lis_activity_id.Add(0);
            lis_activity_name.Add("New...");

            lis_area_id.Add(0);
            lis_area_name.Add("Default area");
            lis_area_full_name.Add("Default area will be automatically select your area.");
            
            // The dialog is dismissed at the end of LoadAreasAndActivities, or in the error
            // handler if fetching or reading them fails.
            pdia_dialog = ProgressDialog.Show(this, "Fetching areas and activities", "Please wait...", true);
			// The spinner adapters are bound after the try/catch even when fetching fails. They
			// then show whatever entries were added, at least the placeholders.
			new Thread(new ThreadStart(delegate
			{
				try {
                    LoadAreasAndActivities();
				}catch(Exception){
					// handle online errors and replies that cannot be read.
					RunOnUiThread(() =>
					{
						GlobalFunctions.MessageBox("Error", GlobalVariables.STR_EXCEPTION_PREFIX_ANDROID + ":An error occured upon fetching areas and activities.", this);
						pdia_dialog.Dismiss();
					});
				}
				RunOnUiThread(() =>
				{
					ArrayAdapter<string> dataAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, lis_area_name);
                    spi_area_select.Adapter = dataAdapter;

                    dataAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, lis_activity_name);
                    spi_activity_select.Adapter = dataAdapter;

                    // Runs after the activity spinner has its adapter, because accepting the
                    // prompt calls SetSelection on it.
                    checkForDuplicatesFromOGD();
				});
			})).Start();

		}

        /// <summary>
        /// Looks for the first online activity whose name matches case-insensitively and whose
        /// start and end dates match by calendar day, then asks whether to merge. int_index starts
        /// at 1 because online activity k sits at spinner position k+1, behind "New..."; e.g. a
        /// match on the third online activity selects position 3. The break means only the first
        /// match is offered.
        /// </summary>
        void checkForDuplicatesFromOGD(){
            int int_index = 1;
            foreach(Dictionary<string,object> dic_row in lis_activities){
                if (dic_activity["Name"].ToString().ToUpper() == dic_row["Name"].ToString().ToUpper())
                {
                    if (Convert.ToDateTime(dic_activity["DateStart"].ToString()).ToString("yyyy-MM-dd") == Convert.ToDateTime(dic_row["Start_Date"].ToString()).ToString("yyyy-MM-dd") )
                    {
                        if (Convert.ToDateTime(dic_activity["DateEnd"].ToString()).ToString("yyyy-MM-dd") == Convert.ToDateTime(dic_row["End_Date"].ToString()).ToString("yyyy-MM-dd") )
                        {
                            Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                            builder.SetTitle("A Similar activity found.")
                                            .SetMessage("A similar activity was found in your online database. Do you want to merge this attendance?") 
                                            .SetIcon(Android.Resource.Drawable.IcDialogAlert)
                                            .SetNegativeButton("NO", (s, args)=>{})
                                            .SetPositiveButton("YES", (s, args)=>{
                                                spi_activity_select.SetSelection(int_index);
                                            })
                                            .Create();
                            builder.Show();
                            break;
                        }
                    }
                }
                int_index++;
            }
        }

        void GetSettingsConfig(){
			LDBAccess.ldacc_database.OpenConnection();
            try{
                // If reading or converting the stored setting throws, the default of true is kept.
                boo_upload_unknownid = Convert.ToBoolean(LDBAccess.ldacc_database.GetConfig(GlobalVariables.STR_SETTINGS_UPLOAD));
            } catch {}
            LDBAccess.ldacc_database.CloseConnection();
        }

        void spi_area_select_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            tvie_fullname.Text = lis_area_full_name[e.Position];
        }

        /// <summary>
        /// Moves to the progress view, then on a background thread reads the local attendance and
        /// shows its count. It then calls SaveAttendance with the area and activity ids at the
        /// spinners' selected positions, so position 0 sends id 0. str_result is filled by
        /// reference for both the result and the failure message.
        /// </summary>
        void but_submit_Click(object sender, EventArgs e)
        {
			string str_result = "";

            tvie_status.Text = "Uploading attendance...";

			LDBAccess.ldacc_database.OpenConnection();
			LDBAccess.ldacc_database.CloseConnection();
			str_result = "";
            vfli_flipper.ShowNext();

			new Thread(new ThreadStart(delegate
			{
                LDBAccess.ldacc_database.OpenConnection();
                lis_filtered_attendance = LDBAccess.ldacc_database.GetAttendance(GlobalVariables.int_activity_id, "", false);
				RunOnUiThread(() =>
					{
						tvie_sub_status.Text = lis_filtered_attendance.Count + " attendees to be upload...";
					});
                try
                {
    				// The last argument is true when uploading unknown ids is turned off in
    				// settings.
    				if (OGDAccess.ogddacc_access.SaveAttendance(dic_activity, lis_filtered_attendance, ref str_result, lis_area_id[spi_area_select.SelectedItemPosition], lis_activity_id[spi_activity_select.SelectedItemPosition], boo_upload_unknownid == false))
    				{
    					RunOnUiThread(() =>
    					{
    						vfli_flipper.ShowNext();
    					});
    					RunOnUiThread(() =>
    					{
    						GlobalFunctions.MessageBox("Upload result", str_result, this);
    					});
    				}
    				else
    				{
    					RunOnUiThread(() =>
    					{
    						// "D6" pads 10 to "000010" after the exception prefix.
    						GlobalFunctions.MessageBox("Error", GlobalVariables.STR_EXCEPTION_PREFIX_ANDROID + 10.ToString("D6") + ": Unable to upload: " + str_result, this);
    					});
    				}
                }catch(Exception exc){
                    RunOnUiThread(() =>
                    {
                        Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                        builder.SetTitle("Error").SetMessage(GlobalVariables.STR_EXCEPTION_PREFIX_ANDROID + 10.ToString("D6") + ": Unable to upload: " + exc.Message + "\n\nPlease try again later.")
                               .SetIcon(Android.Resource.Drawable.IcDialogAlert)
                               .SetNeutralButton("OKAY", (s, args) =>
                                {
                                    // After an exception, dismissing the dialog closes the screen
                                    // rather than returning to the form.
                                    this.Finish();
                                })
                               .Create();
                        builder.Show();
                    });
                }
				// Closes the connection whether the upload succeeded, failed or threw, since the
				// catch does not rethrow.
				LDBAccess.ldacc_database.CloseConnection();
			})).Start();
        }

        /// <summary>
        /// Appends the user's online areas after "Default area", and the online activities after
        /// the "New..." entry, labelled as "Name - Venue", keeping each spinner's lists
        /// index-aligned.
        /// </summary>
        void LoadAreasAndActivities(){
            foreach(Dictionary<string,object> dic_row in OGDAccess.ogddacc_access.GetAreas()){
                lis_area_id.Add(Convert.ToInt32(dic_row["AreaID"]));
                lis_area_name.Add(dic_row["Name"].ToString());
                lis_area_full_name.Add(dic_row["FullName"].ToString());
            }

            // The parsed activities must provide OGDActivityID, Name and Venue here, and
            // Start_Date and End_Date for the duplicate check.
            lis_activities = ExtraFunctions.ParseOGDActivities(OGDAccess.ogddacc_access.GetActivities());

            foreach(Dictionary<string,object> dic_row in lis_activities){
                lis_activity_id.Add(Convert.ToInt32(dic_row["OGDActivityID"]));
                lis_activity_name.Add(dic_row["Name"].ToString() + " - " + dic_row["Venue"].ToString());
            }

            pdia_dialog.Dismiss();
        }

		/// <summary>
		/// The up arrow goes through OnBackPressed. Every item reports handled by returning true.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					// app icon in action bar clicked; go back
					this.OnBackPressed();
					break;
			}
			return true;
		}
	}
}
