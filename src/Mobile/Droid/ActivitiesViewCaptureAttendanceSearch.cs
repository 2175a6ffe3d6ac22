/*
 * Lets the user search the local member list, page through results 25 at a time as they scroll,
 * and record attendance for the activity in GlobalVariables.int_activity_id when a result is
 * tapped and confirmed. The first load and each search run on background threads through
 * LoadMemberList, which rebuilds lis_source and the adapter and posts its view changes back with
 * RunOnUiThread. NextPageMemberList appends further pages to the same list. A confirmed tap fills
 * the detail panel (rlay_current) and saves attendance according to three intent flags. It keeps
 * the saved id so the undo button can remove that record. The screen finishes itself when paused,
 * stopped or backed out of.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.OS;
using Mobile.Droid.Classes;

namespace Mobile.Droid
{
	[Activity(Label = "ActivitiesViewCaptureAttendanceSearch", Theme = "@style/IndigoMaterial.NoActionBar", ScreenOrientation =Android.Content.PM.ScreenOrientation.Landscape)]
    public class ActivitiesViewCaptureAttendanceSearch : Android.Support.V7.App.AppCompatActivity
	{
		/// <summary>
		/// Binds the views, wires the events and starts the full-list load. It then reads the three
		/// intent extras; a missing extra becomes "0", and later code only acts on the value "1".
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.activity_capture_attendance_search);

            var tool = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.tool);
            tool.Title = "Members";
            tool.SetTitleTextColor(Android.Graphics.Color.White);
			SetSupportActionBar(tool);

			//declarations here
            etex_search_members = FindViewById<EditText>(Resource.Id.etex_search_members);
            lvie_search_result = FindViewById<Android.Support.V7.Widget.ListViewCompat>(Resource.Id.isv_search_result);
            rlay_current = FindViewById<RelativeLayout>(Resource.Id.rlay_current);
            but_attendance_undo = FindViewById<Button>(Resource.Id.but_attendance_undo);
            ibut_clear_search = FindViewById<ImageButton>(Resource.Id.ibut_clear_search);
            tvie_fullname = FindViewById<TextView>(Resource.Id.tvie_fullname);
            tvie_member_id = FindViewById<TextView>(Resource.Id.tvie_member_id);
            tvie_isbirthday = FindViewById<TextView>(Resource.Id.tvie_isbirthday);
            tvie_weddingday = FindViewById<TextView>(Resource.Id.tvie_weddingday);
            tvie_area_service = FindViewById<TextView>(Resource.Id.tvie_area_service);
            tvie_search_status = FindViewById<TextView>(Resource.Id.tvie_search_status);
            tvie_total_pax = FindViewById<TextView>(Resource.Id.tvie_total_pax);
            ivie_id = FindViewById<ImageView>(Resource.Id.ivie_id);

			//events here
			ibut_clear_search.Click += delegate
			{
				// Setting the text fires TextChanged, so clearing the box also runs a search with
				// an empty query.
				etex_search_members.Text = "";
			};
            but_attendance_undo.Click += but_attendance_undo_Click;

            etex_search_members.FocusChange += delegate 
			{
				if(this.HasWindowFocus){
					
				}
			};

            // Only one search runs at a time. It takes the text as it stands after the wait, so
            // keystrokes typed during the wait are searched; ones typed while the query runs wait
            // for the next change.
            etex_search_members.TextChanged += async delegate(object sender, TextChangedEventArgs e)
			{
				if(boo_search_inprogress){
					return;
				}

				boo_search_inprogress = true;

                await Task.Delay(700);
                // The query runs off the UI thread; LoadMemberList posts its own view updates back
                // to the UI thread.
                new Thread(new ThreadStart(delegate
				{
                    LoadMemberList(etex_search_members.Text);
					boo_search_inprogress = false;
				})).Start();
                
				// A new search hides the detail panel, so details of the previously tapped member
				// are not shown next to new results.
				if(rlay_current.Visibility == ViewStates.Visible){
					rlay_current.Visibility = Android.Views.ViewStates.Gone;
				}
            };
            // Runs the initial load with the default empty query behind a progress dialog.
            LoadMembersOnBackground();

            lvie_search_result.ItemClick += Lvie_search_result_ItemClick;
            lvie_search_result.Scroll += lvie_search_result_Scroll;

            str_hasmultipleenabled = Intent.GetStringExtra("hasMultipleAttendance") ?? "0";
            str_isforknowndata = Intent.GetStringExtra("isForKnownData") ?? "0";
            str_isforregistered = Intent.GetStringExtra("isForRegistered") ?? "0";
            rlay_current.Visibility = ViewStates.Gone;
        }

		protected override void OnPause()
		{
			base.OnPause();

			this.Finish();
		}

		protected override void OnStart()
		{
			base.OnStart();
		}

		protected override void OnRestart()
		{
			base.OnRestart();
		}

        void LoadMembersOnBackground(){
            // The dialog is a local, not the pdia_dialog field, and the loading thread dismisses
            // it once LoadMemberList returns.
            ProgressDialog pdia_dialog = ProgressDialog.Show(this, "", "Loading list of members...", true);
            new Thread(new ThreadStart(delegate{
                LoadMemberList();
                pdia_dialog.Dismiss();
            })).Start();
        }

        /// <summary>
        /// Fetches the next page when four things hold: the last visible row is the last row, the
        /// list is longer than one screen, the row count equals int_item_ctr (every page so far
        /// came back full), and no page fetch is in progress. For example, after a search that
        /// returns 25 rows, FirstVisibleItem 15 plus VisibleItemCount 10 makes 25, which equals
        /// both the total and int_item_ctr, so page 1 is fetched. A search that returned 18 rows
        /// fails the int_item_ctr check (18 against 25) and never pages.
        /// </summary>
        async void lvie_search_result_Scroll(object sender, AbsListView.ScrollEventArgs e)
        {
            int int_current_row = e.FirstVisibleItem + e.VisibleItemCount;
            if (int_current_row == e.TotalItemCount 
                && e.VisibleItemCount != e.TotalItemCount 
                && int_current_row == int_item_ctr
                && !boo_page_inprogress)
            {
                // The page is advanced before the delayed fetch; LoadMemberList resets it to 0 for
                // each new search. Scroll events during the wait fetch no further page.
                boo_page_inprogress = true;
                int_result_page += 1;

                await Task.Delay(500);
                // Uses the current search text, so the new page continues the same query that
                // LoadMemberList started.
                NextPageMemberList(etex_search_members.Text, 25);
                boo_page_inprogress = false;
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the attendance saved by the last confirmed tap. On
        /// success it clears int_current_attendance_id, hides the panel, dims and disables the
        /// button and recounts the attendees. On failure everything is left as it was, so the user
        /// can try again.
        /// </summary>
        void but_attendance_undo_Click(object sender, EventArgs e)
        {
            Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle("Confirmation").SetMessage("Are you sure you want to undo the attendance? This attendance cannot be recovered after Undo.")
                               .SetPositiveButton("Yes, undo", (s, args) =>
                {
                    LDBAccess.ldacc_database.OpenConnection();
                    if (LDBAccess.ldacc_database.RemoveAttendance(int_current_attendance_id))
                    { 
                        Toast.MakeText(this, "Attendanee removed successfully.", ToastLength.Short).Show();
                        rlay_current.Visibility = Android.Views.ViewStates.Gone;
                        int_current_attendance_id = 0;
                        but_attendance_undo.Enabled = false;
                        but_attendance_undo.Alpha = 0.3f;
                        // "N0" formats the count with group separators and no decimals, e.g. 1234
                        // becomes "1,234" under an English culture.
                        tvie_total_pax.Text = "Pax: " + LDBAccess.ldacc_database.GetAttendeesCount(GlobalVariables.int_activity_id, null, true).ToString("N0");
                    } else {
						Toast.MakeText(this, "Unable to delete, please try again.", ToastLength.Short).Show();
                    }
                    LDBAccess.ldacc_database.CloseConnection();
                })
                               .SetNegativeButton("No", (s, args)=>{}).Show();
        }

        /// <summary>
        /// Shows a confirmation dialog. The keyboard is hidden at once, before the user answers. On
        /// "Yes" the panel is reset, filled from the member lookup, and attendance is saved by the
        /// rules below.
        /// </summary>
        void Lvie_search_result_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle("Confirmation").SetMessage("Add " + lis_source[e.Position].Name)
                   .SetPositiveButton("Yes", (s, args) =>
                {
                    if(rlay_current.Visibility == ViewStates.Gone){
                        rlay_current.Visibility = ViewStates.Visible;
					}

					int int_id = 0;
					// These placeholders stay if the lookup returns no rows. The panel then shows
					// "Unknown ID" with the tapped Member_Id.
					tvie_fullname.Text = "Unknown ID";
                    tvie_member_id.Text = lis_source[e.Position].Member_Id;
					tvie_isbirthday.Text = "";
					tvie_weddingday.Text = "";
					tvie_area_service.Text = "";
                    ivie_id.SetImageResource(0);
                    but_attendance_undo.Enabled = false;
                    but_attendance_undo.Alpha = 0.3f;
                    int_current_attendance_id = 0;

					LDBAccess.ldacc_database.OpenConnection();
                    // Looks the member up again by Member_Id. Each returned row overwrites the
                    // panel fields, so if several rows match, the last one is what remains shown.
                    List<Dictionary<string, object>> lis_members = LDBAccess.ldacc_database.GetMembers(lis_source[e.Position].Member_Id, "", "", "", 25, 0);
					foreach (Dictionary<string, object> row in lis_members)
					{
						int_id = Convert.ToInt32(row["ID"].ToString());
						LDBAccess.ldacc_photos.OpenConnection();
						// A null photo makes blob_photo.Length throw; the catch below then shows
						// the placeholder person icon.
						byte[] blob_photo = LDBAccess.ldacc_photos.GetPhoto(lis_source[e.Position].Member_Id);
						try
						{
							ivie_id.SetImageBitmap(BitmapFactory.DecodeByteArray(blob_photo, 0, blob_photo.Length));
						}
						catch (Exception)
						{
							ivie_id.SetImageResource(Resource.Drawable.icon_person_black);
						}
						LDBAccess.ldacc_photos.CloseConnection();
						tvie_fullname.Text = row["LastName"].ToString() + ", " + row["FirstName"].ToString() + " " + row["MiddleName"].ToString();
                        tvie_member_id.Text = row["MemberID"].ToString();
						tvie_area_service.Text = row["ServiceCode"].ToString() + " - " + row["AreaName"].ToString();
						try
						{
							// Only the month is compared, so any birthday or wedding date in the
							// current month shows the greeting. Both checks share one try, so an
							// unparseable Birthday also skips the wedding check.
							if (Convert.ToDateTime(row["Birthday"].ToString()).Month == DateTime.Now.Month)
							{
								tvie_isbirthday.Text = "Happy Birthday!";
								tvie_isbirthday.SetTextColor(Color.Blue);
							}
							if (Convert.ToDateTime(row["Wedding"].ToString()).Month == DateTime.Now.Month)
							{
								tvie_weddingday.Text = "Happy Anniversary!";
								tvie_weddingday.SetTextColor(Color.Red);
							}
						}
						catch (Exception) { }

					}
                    // Not yet attended: in registered-only mode ("1") it saves only when
                    // IsRegistered is true, otherwise it always saves. Already attended: it saves
                    // another record only when multiple attendance is "1"; otherwise it just
                    // reports the duplicate.
                    if(LDBAccess.ldacc_database.HasAttended(GlobalVariables.int_activity_id, lis_source[e.Position].Member_Id) == false){
                        if(str_isforregistered == "1"){
                            if (LDBAccess.ldacc_database.IsRegistered(GlobalVariables.int_activity_id, lis_source[e.Position].Member_Id))
                            {
                                int_current_attendance_id = LDBAccess.ldacc_database.SaveAttendance(GlobalVariables.int_activity_id, lis_source[e.Position].Member_Id);
                                Toast.MakeText(this, lis_source[e.Position].Member_Id + " successfully added.", ToastLength.Short).Show();
                            } else {
                                GlobalFunctions.MessageBox("Not registered", lis_source[e.Position].Member_Id + " is not registered on this event.", this);
                            }
                        } else {
                            int_current_attendance_id = LDBAccess.ldacc_database.SaveAttendance(GlobalVariables.int_activity_id, lis_source[e.Position].Member_Id);
                            Toast.MakeText(this, lis_source[e.Position].Member_Id + " successfully added.", ToastLength.Short).Show();
                        }
                    } else {
                        if(str_hasmultipleenabled == "1"){
                            int_current_attendance_id = LDBAccess.ldacc_database.SaveAttendance(GlobalVariables.int_activity_id, lis_source[e.Position].Member_Id);
                            Toast.MakeText(this, lis_source[e.Position].Member_Id + " successfully added.", ToastLength.Short).Show();
                        } else {
							Toast.MakeText(this, lis_source[e.Position].Member_Id + " is already in the attendance list.", ToastLength.Short).Show();
						}
                    }
					// Recounts while the database connection is still open, before it is closed
					// below.
					tvie_total_pax.Text = "Pax: " + LDBAccess.ldacc_database.GetAttendeesCount(GlobalVariables.int_activity_id, null, true).ToString("N0");
					LDBAccess.ldacc_database.CloseConnection();

					// SaveAttendance's returned id enables undo. When no save happened, the id is
					// still 0 from the reset above, so undo stays disabled.
					if(int_current_attendance_id > 0){
						but_attendance_undo.Enabled = true;
						but_attendance_undo.Alpha = 1;
					}
                })
                               .SetNegativeButton("No", (s, args)=>{}).Show();

			InputMethodManager mgr = (InputMethodManager)GetSystemService(Context.InputMethodService);
            mgr.HideSoftInputFromWindow(etex_search_members.WindowToken, 0);
        }

        /// <summary>
        /// Starts a new search. It resets paging so that one full page of 25 is expected and the
        /// page number is 0. It builds a fresh list from the first 25 matches and binds a new
        /// adapter on the UI thread. It is called from background threads.
        /// </summary>
        void LoadMemberList(string str_search_query = "")
        {
            int_item_ctr = 25;
            int_result_page = 0;

            RunOnUiThread(() =>
            {
                tvie_search_status.Visibility = ViewStates.Visible;
            });

            lis_source = new List<Attendance>();
            LDBAccess.ldacc_database.OpenConnection();
            List<Dictionary<string, object>> lis_result = LDBAccess.ldacc_database.GetMembers(str_search_query, "", "", "", 25, 0);
            LDBAccess.ldacc_database.CloseConnection();
            foreach (Dictionary<string, object> dic_row in lis_result)
            {
                Attendance att = new Attendance
                {
                    Id = Convert.ToInt32(dic_row["ID"]),
					Name = dic_row["LastName"] + ", " + dic_row["FirstName"] + " (" + dic_row["AreaName"] + ")",
					Member_Id = dic_row["MemberID"].ToString(),
                };
				
                lis_source.Add(att);
            }


            ada_adapter = new AttendanceAdapter(this, lis_source);

            RunOnUiThread(() =>
             {
                 lvie_search_result.Adapter = ada_adapter; //bind listview to adapter
                 // On zero results the status text stays visible with the message; otherwise it is
                 // hidden.
                 if(lis_source.Count==0)
                 {
                     tvie_search_status.Text = "No member found.";
                 } else {
                     tvie_search_status.Visibility = ViewStates.Gone;
                 }
             });
        }

        /// <summary>
        /// Appends the next page to lis_source, passing int_result_page as the final GetMembers
        /// argument. int_item_ctr grows by int_result whether or not that many rows arrived. Once a
        /// page comes back short, the row count never matches it again and the scroll handler stops
        /// paging.
        /// </summary>
        void NextPageMemberList(string str_search_query = "", int int_result = 25)
        {
            List<Dictionary<string,object>> lis_result;

            LDBAccess.ldacc_database.OpenConnection();
            lis_result = LDBAccess.ldacc_database.GetMembers(str_search_query, "", "", "", int_result, int_result_page);
            LDBAccess.ldacc_database.CloseConnection();

            foreach(Dictionary<string,object> dic_row in lis_result)
            {
                Attendance att = new Attendance
                {
                    Id = Convert.ToInt32(dic_row["ID"]),
					Name = dic_row["LastName"] + ", " + dic_row["FirstName"] + " (" + dic_row["AreaName"] + ")",
					Member_Id = dic_row["MemberID"].ToString(),
                };
                lis_source.Add(att);
            }

            int_item_ctr += int_result;
            // The adapter is refreshed in place, so the list keeps its scroll position.
            ada_adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Any touch on the activity that reaches this handler hides the soft keyboard.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
		{
			InputMethodManager mgr = (InputMethodManager)GetSystemService(Context.InputMethodService);
			mgr.HideSoftInputFromWindow(etex_search_members.WindowToken, 0);
			return base.OnTouchEvent(e);
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();

			this.Finish();
		}

		protected override void OnStop()
		{
			base.OnStop();

			this.Finish();
		}

        private ImageButton ibut_clear_search;
        private Button but_attendance_undo;
        private EditText etex_search_members;
        private TextView tvie_fullname;
        private TextView tvie_member_id;
        private TextView tvie_isbirthday;
        private TextView tvie_weddingday;
        private TextView tvie_area_service;
        private TextView tvie_search_status;
        private TextView tvie_total_pax;
        private ImageView ivie_id;
        private Android.Support.V7.Widget.ListViewCompat lvie_search_result;
        private RelativeLayout rlay_current;
        /// <summary>
        /// Row count expected if every page so far came back full; the scroll handler compares it
        /// with the actual count.
        /// </summary>
        private int int_item_ctr;
        /// <summary>
        /// Id of the attendance saved by the last confirmed tap; 0 means there is nothing to undo.
        /// </summary>
        private int int_current_attendance_id;

        /// <summary>
        /// Static, so the list and adapter are shared by every instance of this activity. Item
        /// clicks index lis_source by list position.
        /// </summary>
        private static AttendanceAdapter ada_adapter;
        private static List<Attendance> lis_source;

        static int int_result_page = 0;
        /// <summary>
        /// Set while a search is waiting or running; text changes during that time start no new
        /// search.
        /// </summary>
        bool boo_search_inprogress = false;
        bool boo_page_inprogress = false;
        ProgressDialog pdia_dialog;

		private string str_isforknowndata = "";
        private string str_isforregistered = "";
        private string str_hasmultipleenabled = "";
    }
}
