/*
 * Acts as a client for an ASP.NET WebForms site on behalf of one signed-in user. Login scrapes the
 * hidden postback fields from the login page and posts them back with the credentials, so the
 * session cookies land in a shared CookieContainer. Every later HttpWebRequest reuses that
 * container, so Login has to succeed first. The read methods fetch HTML pages or `_json.aspx`
 * endpoints, parse them with HtmlAgilityPack or Json.NET, and return lists of string-keyed
 * dictionaries stamped with the ministry code; where no area id is given, they scrape it from an
 * `areaid: "…"` marker in a page head. SaveAttendance builds a CSV from attendee dictionaries and
 * uploads it as a multipart form. Failures come back as ArgumentException whose ParamName carries
 * a code: "3" for network errors, "2" for rejected credentials and "0" otherwise.
 */
using Android.Graphics;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace BusinessLogic
{
    /// <summary>
    /// Each instance holds one base URL, one ministry code and one cookie jar, so every call on it
    /// runs inside the session that Login opened on that same instance.
    /// </summary>
    class OGDDataAccess
    {
        /// <summary>
        /// Copied into every dictionary the read methods return, under the key "MinistryCode", so
        /// rows from several instances can be merged and still told apart.
        /// </summary>
        string str_ministry_code;
        /// <summary>
        /// After the constructor this always ends in "/", so page names such as "login.aspx" or
        /// "rfid/…" are appended to it directly.
        /// </summary>
        string str_database_url;
        /// <summary>
        /// Filled by the Login POST and attached to every HttpWebRequest afterwards, which is how
        /// the later requests carry the session. The HtmlWeb.Load calls in this class are not given
        /// this container.
        /// </summary>
        CookieContainer ccon_session = new CookieContainer();

        public OGDDataAccess(string str_url, string str_code)
        {
            // Normalises the base so later concatenation never doubles or drops a slash. For
            // example, "host/app" becomes "host/app/", and "host/app/" is left as it is. An empty
            // string becomes "/", and a null URL throws NullReferenceException here.
            if (!str_url.EndsWith("/"))
            {
                str_url = str_url + "/";
            }
            
            str_database_url = str_url;
            str_ministry_code = str_code;
        }

        /// <summary>
        /// Returns 1 when the reply to the login POST does not contain the text "Invalid
        /// Credentials!". Otherwise it throws ArgumentException: "2" for that text, "3" for network
        /// or HTTP errors, "0" for anything else. Any reply page without that exact text counts as
        /// a successful login.
        /// </summary>
        public int Login(string str_username, string str_password)
        {
            try
            {
                // The login page is fetched first only to read the WebForms hidden fields. The
                // server checks the POST against them, so they must come from a fresh copy of the
                // page.
                HtmlWeb web_html = new HtmlWeb();
                string str_login_url = str_database_url + "login.aspx";
                HtmlDocument doc_html_login = web_html.Load(str_login_url);

                // If any of these inputs is missing, SelectSingleNode returns null and the call
                // throws NullReferenceException, which the general handler below turns into code
                // "0".
                string str___VIEWSTATE = doc_html_login.DocumentNode.SelectSingleNode("//input[@name='__VIEWSTATE']").GetAttributeValue("value", "");
                string str___VIEWSTATEGENERATOR = doc_html_login.DocumentNode.SelectSingleNode("//input[@name='__VIEWSTATEGENERATOR']").GetAttributeValue("value", "");
                string str___EVENTVALIDATION = doc_html_login.DocumentNode.SelectSingleNode("//input[@name='__EVENTVALIDATION']").GetAttributeValue("value", "");
                // The button's own value is echoed back, because WebForms works out which button
                // raised the postback from the name/value pair it receives.
                string str_btnLogin = doc_html_login.DocumentNode.SelectSingleNode("//input[@name='btnLogin']").GetAttributeValue("value", "");

                HttpWebRequest httpreq_login;
                HttpWebResponse httpres_login_res = null;
                string str_login_res = null;

                // This request carries the shared cookie container, so the session cookie set in
                // the login reply is stored for all later methods.
                httpreq_login = (HttpWebRequest)WebRequest.Create(str_database_url + "login.aspx");
                httpreq_login.UserAgent = "Attendance Capture Software v2.0";
                httpreq_login.ContentType = "application/x-www-form-urlencoded";
                httpreq_login.Method = "POST";
                httpreq_login.CookieContainer = ccon_session;

                // The body is url-encoded form data. Each value goes through UrlEncode so that
                // characters such as '+', '/', '=' and '&' in the viewstate or the password do not
                // break the field boundaries.
                StreamWriter streamw_login = new StreamWriter(httpreq_login.GetRequestStream());
                string str_login_req = "__VIEWSTATE=" + WebUtility.UrlEncode(str___VIEWSTATE) +
                    "&__VIEWSTATEGENERATOR=" + WebUtility.UrlEncode(str___VIEWSTATEGENERATOR) +
                    "&__EVENTVALIDATION=" + WebUtility.UrlEncode(str___EVENTVALIDATION) +
                    "&txtUsername=" + WebUtility.UrlEncode(str_username) +
                    "&txtPassword=" + WebUtility.UrlEncode(str_password) +
                  "&btnLogin=" + WebUtility.UrlEncode(str_btnLogin);

                // A failed write is reported as code "0". The finally block closes the writer,
                // which flushes the body and closes the request stream; that has to happen before
                // GetResponse is called.
                try
                {
                    streamw_login.Write(str_login_req);
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine("Login(): " + ex.Message);
                    throw new ArgumentException("Unknown error encountered.", "0");
                }
                finally
                {
                    streamw_login.Close();
                }

                // GetResponse throws WebException for connection failures and for non-success HTTP
                // statuses alike, and both end up as code "3".
                httpres_login_res = (HttpWebResponse)httpreq_login.GetResponse();
                
                using (StreamReader streamr = new StreamReader(httpres_login_res.GetResponseStream()))
                {
                    str_login_res = streamr.ReadToEnd();
                    streamr.Close();
                }

                // Success is judged only by the absence of this message in the returned HTML, not
                // by the status code or by any cookie.
                if (str_login_res.IndexOf("Invalid Credentials!") == -1)
                {
                    return 1;
                }
                else
                {
                    Console.Write("Login(): Invalid credentials");
                    throw new ArgumentException("Incorrect username and/or password.", "2");
                }
            }
            catch (WebException ex)
            {
                // Covers DNS, connection and timeout failures, as well as HTTP error statuses
                // raised by GetResponse.
                Console.WriteLine("Login(): " + ex.Message);
                throw new ArgumentException("Please check your internet connection.", "3");
            }
            catch (ArgumentException ex)
            {
                // Passes on the ArgumentExceptions built above (code "2", or "0" from the write)
                // unchanged; otherwise the general handler below would relabel them as "0".
                throw ex;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Login(): " + ex.Message);
                throw new ArgumentException("Unknown error encountered.", "0");
            }
        }

        /// <summary>
        /// Returns the areas that the AREA JSON endpoint lists for an area id and a search key, one
        /// dictionary per result with AreaID, Name, FullName and MinistryCode. An id of 0 means the
        /// user's own area, which is read from the member export page. No catch here treats
        /// ArgumentException specially, so a failure in the scraping steps surfaces as code "0".
        /// </summary>
        public List<Dictionary<string, dynamic>> GetAreas(int int_area_id = 0, string str_key = "")
        {
            List<Dictionary<string, dynamic>> lis_data = new List<Dictionary<string, dynamic>>();

            try
            {
                HttpWebRequest httpreq_res;
                HttpWebResponse httpres_res;
                StreamReader streamr;
                string str_res;
                
                HtmlWeb web_html = new HtmlWeb();
                // The page loaded here is overwritten by LoadHtml below, so this object serves
                // only as a parser. The load still costs one HTTP request.
                HtmlDocument doc_html = web_html.Load(str_database_url + "default.aspx");

                if (int_area_id == 0)
                {
                    // The export page is requested with the session cookies, because its head
                    // script holds the area id of the signed-in user.
                    httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "rfid/rfid_exportmembers.aspx");
                    httpreq_res.Method = "GET";
                    httpreq_res.CookieContainer = ccon_session;
                    httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                    streamr = new StreamReader(httpres_res.GetResponseStream());
                    str_res = streamr.ReadToEnd();
                    streamr.Close();

                    doc_html.LoadHtml(str_res);
                    string str_html_head = doc_html.DocumentNode.SelectSingleNode("//head").InnerHtml;

                    // This cut takes the text after the 9-character marker `areaid: "`, and the
                    // next line keeps the text up to the closing quote. For example, `areaid:
                    // "1234",` gives "1234" and then 1234. If the marker is absent, IndexOf
                    // returns -1, so the cut starts at index 8 of the head.
                    str_html_head = str_html_head.Substring(str_html_head.IndexOf("areaid: \"") + 9);
                    str_html_head = str_html_head.Substring(0, str_html_head.IndexOf("\""));

                    int_area_id = Convert.ToInt32(str_html_head);
                }

                // The key is url-encoded, and an empty key sends "key=" with nothing after it. The
                // int id is formatted by plain string concatenation.
                httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "_json.aspx?fn=AREA&areaid=" + int_area_id + "&key=" + WebUtility.UrlEncode(str_key));
                httpreq_res.Method = "GET";
                httpreq_res.CookieContainer = ccon_session;
                httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                streamr = new StreamReader(httpres_res.GetResponseStream());
                str_res = streamr.ReadToEnd();
                streamr.Close();

                // The response is read as an object with a "results" array whose items have "id"
                // and "text". A missing member makes the dynamic access throw, and that becomes
                // code "0".
                dynamic dyn_json = JsonConvert.DeserializeObject(str_res);
                foreach (dynamic row in dyn_json.results)
                {
                    Dictionary<string, dynamic> item = new Dictionary<string, dynamic>();
                    // The text is treated as a path separated by '>', and Name keeps only the last
                    // segment, trimmed. For example, "North > East > Block 3" gives the Name
                    // "Block 3", while FullName keeps the whole string. Text with no '>' is used
                    // whole.
                    string[] strArray = ((string)row.text).Split('>');
                    string name = strArray[strArray.Length - 1].Trim();
                    item.Add("AreaID", (string)row.id);
                    item.Add("Name", name);
                    item.Add("FullName", (string)row.text);
                    item.Add("MinistryCode", str_ministry_code);
                    lis_data.Add(item);
                }

                return lis_data;
            }
            catch (WebException ex)
            {
                Console.WriteLine("GetAreas(): " + ex.Message);
                throw new ArgumentException("Please check your internet connection.", "3");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("GetAreas(): " + ex.Message);
                throw new ArgumentException("Unknown error encountered.", "0");
            }
        }

        /// <summary>
        /// Reads the areas overview grid (always requested with areaid=0), then calls GetAreas once
        /// for each link, using the id from the link and the link text as the search key. The
        /// results are concatenated in link order, and duplicates are not removed.
        /// </summary>
        public List<Dictionary<string, dynamic>> GetAreasBySubArea(int int_area_id = 0)
        {
            List<Dictionary<string, dynamic>> lis_data = new List<Dictionary<string, dynamic>>();

            try
            {
                HtmlWeb web_html = new HtmlWeb();
                // Used only as a parser; LoadHtml below replaces what this request loaded.
                HtmlDocument doc_html = web_html.Load(str_database_url + "default.aspx");

                // The grid request is fixed to areaid=0 regardless of the parameter passed in.
                HttpWebRequest httpreq_area_grid = (HttpWebRequest)WebRequest.Create(str_database_url + "_ajax.aspx?fn=GetAreasOverviewGrid&areaid=0");

                httpreq_area_grid.Method = "GET";
                httpreq_area_grid.CookieContainer = ccon_session;
                HttpWebResponse httpres_area_grid = (HttpWebResponse)httpreq_area_grid.GetResponse();
                StreamReader streamr = new StreamReader(httpres_area_grid.GetResponseStream());
                string str_area_grid = streamr.ReadToEnd();
                streamr.Close();

                doc_html.LoadHtml(str_area_grid);

                HtmlNodeCollection nodecol_area = doc_html.DocumentNode.SelectNodes("//a");

                // SelectNodes gives null, not an empty collection, when the grid has no links.
                for (int int_nodecol_index = 0; nodecol_area != null && int_nodecol_index < nodecol_area.Count; int_nodecol_index++)
                {
                    // The id is whatever follows the first '=' in the href. For example,
                    // "x.aspx?areaid=57" gives "57". A link with no href gives "", and
                    // Convert.ToInt32 then throws FormatException, which fails the whole call with
                    // code "0".
                    string str_new_area_id = nodecol_area[int_nodecol_index].GetAttributeValue("href", string.Empty);
                    str_new_area_id = str_new_area_id.Substring((str_new_area_id.IndexOf("=") + 1));

                    // The link text, with only <b> and </b> stripped, becomes the search key. Any
                    // other markup or HTML entities stay in the key as they are.
                    string str_key = nodecol_area[int_nodecol_index].InnerHtml;
                    str_key = str_key.Replace("<b>", "").Replace("</b>", "");

                    // Each GetAreas call makes its own requests. Its ArgumentExceptions reach the
                    // ArgumentException handler below unchanged, so the first failing link aborts
                    // the whole list.
                    lis_data.AddRange(GetAreas(Convert.ToInt32(str_new_area_id), str_key));
                }

                return lis_data;
            }
            catch (WebException ex)
            {
                Console.WriteLine("GetAreasBySubArea(): " + ex.Message);
                throw new ArgumentException("Please check your internet connection.", "3");
            }
            catch (ArgumentException ex)
            {
                // Keeps the codes produced inside GetAreas instead of collapsing them to "0".
                throw ex;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("GetAreasBySubArea(): " + ex.Message);
                throw new ArgumentException("Unknown error encountered.", "0");
            }
        }

        /// <summary>
        /// Collects areas by querying the AREA endpoint once for every lowercase letter from 'a' to
        /// 'z' (26 requests) under one area id, and concatenates all the results. An area whose
        /// text matches several letters appears once for each of them. A parse failure for one
        /// letter is logged and skipped, while a network failure on any request aborts the whole
        /// call with code "3".
        /// </summary>
        public List<Dictionary<string, dynamic>> GetAreasBruteforce(int int_area_id = 0)
        {
            List<Dictionary<string, dynamic>> lis_data = new List<Dictionary<string, dynamic>>();

            try
            {
                HttpWebRequest httpreq_res;
                HttpWebResponse httpres_res;
                StreamReader streamr;
                string str_res;
                
                HtmlWeb web_html = new HtmlWeb();
                // Used only as a parser; its content is replaced by LoadHtml when the area id is
                // scraped.
                HtmlDocument doc_html = web_html.Load(str_database_url + "default.aspx");

                // An id of 0 means the user's own area, found through the same head-marker scrape
                // as in GetAreas.
                if (int_area_id == 0)
                {
                    httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "rfid/rfid_exportmembers.aspx");
                    httpreq_res.Method = "GET";
                    httpreq_res.CookieContainer = ccon_session;
                    httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                    streamr = new StreamReader(httpres_res.GetResponseStream());
                    str_res = streamr.ReadToEnd();
                    streamr.Close();

                    doc_html.LoadHtml(str_res);
                    string str_html_head = doc_html.DocumentNode.SelectSingleNode("//head").InnerHtml;

                    str_html_head = str_html_head.Substring(str_html_head.IndexOf("areaid: \"") + 9);
                    str_html_head = str_html_head.Substring(0, str_html_head.IndexOf("\""));

                    int_area_id = Convert.ToInt32(str_html_head);
                }

                // The loop runs over character codes, so it covers 'a' through 'z' inclusive, 26
                // iterations, in alphabetical order.
                for (int int_char = 'a'; int_char <= 'z'; int_char++)
                {
                    string str_char = ((char) int_char).ToString();

                    httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "_json.aspx?fn=AREA&areaid=" + int_area_id + "&key=" + WebUtility.UrlEncode(str_char));
                    httpreq_res.Method = "GET";
                    httpreq_res.CookieContainer = ccon_session;
                    httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                    streamr = new StreamReader(httpres_res.GetResponseStream());
                    str_res = streamr.ReadToEnd();
                    streamr.Close();

                    // Only the parsing is guarded here. A letter that returns malformed JSON or
                    // lacks "results" adds nothing, and the rows already collected for earlier
                    // letters are kept.
                    try
                    {
                        dynamic dyn_json = JsonConvert.DeserializeObject(str_res);
                        foreach (dynamic row in dyn_json.results)
                        {
                            Dictionary<string, dynamic> item = new Dictionary<string, dynamic>();
                            // Name is the last '>' segment of the text, trimmed, exactly as in
                            // GetAreas.
                            string[] strArray = ((string)row.text).Split('>');
                            string name = strArray[strArray.Length - 1].Trim();
                            item.Add("AreaID", (string)row.id);
                            item.Add("Name", name);
                            item.Add("FullName", (string)row.text);
                            item.Add("MinistryCode", str_ministry_code);
                            lis_data.Add(item);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine("GetAreasBruteforce(): " + ex.Message);
                    }
                }

                return lis_data;
            }
            catch (WebException ex)
            {
                Console.WriteLine("GetAreasBruteforce(): " + ex.Message);
                throw new ArgumentException("Please check your internet connection.", "3");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("GetAreasBruteforce(): " + ex.Message);
                throw new ArgumentException("Unknown error encountered.", "0");
            }
        }

        /// <summary>
        /// Lists the activity types offered on the "add activity" form by reading the option texts
        /// of its cboType dropdown. Each dictionary holds only Name and MinistryCode.
        /// </summary>
        public List<Dictionary<string, dynamic>> GetActivityTypes()
        {
            List<Dictionary<string, dynamic>> lis_data = new List<Dictionary<string, dynamic>>();

            try
            {
                HtmlWeb web_html = new HtmlWeb();
                // Used only as a parser; LoadHtml below replaces its content.
                HtmlDocument doc_html = web_html.Load(str_database_url + "default.aspx");

                HttpWebRequest httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "activity_util.aspx?mode=add");
                httpreq_res.Method = "GET";
                httpreq_res.CookieContainer = ccon_session;
                HttpWebResponse httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                StreamReader streamr = new StreamReader(httpres_res.GetResponseStream());
                string str_res = streamr.ReadToEnd();
                streamr.Close();

                doc_html.LoadHtml(str_res);
                // The dropdown's inner HTML is parsed again on its own, so the "//option" query
                // below can only match options inside cboType. A page without that select throws
                // NullReferenceException, which becomes code "0".
                string str_html_type_list = doc_html.DocumentNode.SelectSingleNode("//select[@name='cboType']").InnerHtml;
                doc_html.LoadHtml(str_html_type_list);

                HtmlNodeCollection nodes_activity_type = doc_html.DocumentNode.SelectNodes("//option");

                foreach (HtmlNode node_activity_type in nodes_activity_type)
                {
                    // Only the visible option text is kept; the option value attributes are not
                    // read.
                    lis_data.Add(new Dictionary<string, dynamic> {
                        { "Name", node_activity_type.InnerText },
                        { "MinistryCode", str_ministry_code }
                    });
                }

                return lis_data;
            }
            catch (WebException ex)
            {
                Console.WriteLine("GetActivityTypes(): " + ex.Message);
                throw new ArgumentException("Please check your internet connection.", "3");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("GetActivityTypes(): " + ex.Message);
                throw new ArgumentException("Unknown error encountered.", "0");
            }
        }

        /// <summary>
        /// Exports the member list as CSV. It GETs the export page to collect the hidden fields and
        /// the user's area id, posts the form back for that area, and maps each CSV data row to a
        /// dictionary. Column order is LAST, FIRST, middle, nick, birthday, wedding, member id,
        /// RFID, gender, service code and area full name.
        /// </summary>
        public List<Dictionary<string, dynamic>> GetMembers()
        {
            List<Dictionary<string, dynamic>> lis_data = new List<Dictionary<string, dynamic>>();

            try
            {
                HtmlWeb web_html = new HtmlWeb();
                HtmlDocument doc_html = web_html.Load(str_database_url + "default.aspx");

                // The GET is needed both for the hidden postback fields and for the area id in the
                // page head; the POST below cannot be built without them.
                HttpWebRequest httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "rfid/rfid_exportmembers.aspx");
                httpreq_res.Method = "GET";
                httpreq_res.CookieContainer = ccon_session;
                HttpWebResponse httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                StreamReader streamr = new StreamReader(httpres_res.GetResponseStream());
                string str_res = streamr.ReadToEnd();
                streamr.Close();

                doc_html.LoadHtml(str_res);

                string str___VIEWSTATE = doc_html.DocumentNode.SelectSingleNode("//input[@name='__VIEWSTATE']").GetAttributeValue("value", "");
                string str___VIEWSTATEGENERATOR = doc_html.DocumentNode.SelectSingleNode("//input[@name='__VIEWSTATEGENERATOR']").GetAttributeValue("value", "");
                string str___EVENTVALIDATION = doc_html.DocumentNode.SelectSingleNode("//input[@name='__EVENTVALIDATION']").GetAttributeValue("value", "");
                string str_btnGO = doc_html.DocumentNode.SelectSingleNode("//input[@name='btnGO']").GetAttributeValue("value", "");

                // Same marker scrape as elsewhere: the text between `areaid: "` and the next quote
                // is parsed as the area id.
                string str_html_head = doc_html.DocumentNode.SelectSingleNode("//head").InnerHtml;
                str_html_head = str_html_head.Substring(str_html_head.IndexOf("areaid: \"") + 9);
                str_html_head = str_html_head.Substring(0, str_html_head.IndexOf("\""));

                int int_area_id = Convert.ToInt32(str_html_head);

                // A new request object is created because an HttpWebRequest cannot be sent twice.
                // The POST goes back to the same page, with the session cookies attached.
                httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "rfid/rfid_exportmembers.aspx");
                httpres_res = null;
                str_res = null;
                httpreq_res.UserAgent = "Attendance Capture Software v2.0";
                httpreq_res.ContentType = "application/x-www-form-urlencoded";
                httpreq_res.Method = "POST";
                httpreq_res.CookieContainer = ccon_session;

                StreamWriter streamw_export = new StreamWriter(httpreq_res.GetRequestStream());
                string str_export_req = "__VIEWSTATE=" + WebUtility.UrlEncode(str___VIEWSTATE) +
                    "&__VIEWSTATEGENERATOR=" + WebUtility.UrlEncode(str___VIEWSTATEGENERATOR) +
                    "&__EVENTVALIDATION=" + WebUtility.UrlEncode(str___EVENTVALIDATION) +
                    "&btnGo=" + WebUtility.UrlEncode(str_btnGO) +
                    "&txtAreaID=" + WebUtility.UrlEncode(int_area_id.ToString());

                try
                {
                    streamw_export.Write(str_export_req);
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine("GetMembers(): " + ex.Message);
                    throw new ArgumentException("Unknown error encountered.", "0");
                }
                finally
                {
                    streamw_export.Close();
                }

                httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                // ISO-8859-1 maps each byte to one character, so bytes above 127 in the export
                // come through as Latin-1 letters rather than being decoded as UTF-8.
                streamr = new StreamReader(httpres_res.GetResponseStream(), Encoding.GetEncoding("ISO-8859-1"));
                str_res = streamr.ReadToEnd();
                streamr.Close();

                // The text is split on CRLF or the device's newline and then on plain commas. A
                // quoted field that contains a comma shifts every later column.
                string[] arr_data = str_res.Split(new[] { "\r\n", Environment.NewLine },
                               StringSplitOptions.None);
                // Each line is handled on its own. Row order in the result follows the order in
                // the export.
                foreach (string str_row in arr_data)
                {
                    string[] arr_row = str_row.Split(',');
                    // Lines with fewer than two fields, such as blank lines, are skipped, and so
                    // is the header row whose first two fields are "LAST" and "FIRST". Any other
                    // row must have at least 11 fields; a shorter one throws
                    // IndexOutOfRangeException and fails the whole call with code "0".
                    if (arr_row.Length > 1 && !arr_row[0].Equals("LAST") && !arr_row[1].Equals("FIRST"))
                    {
                        string str_birthday = "";
                        if (!arr_row[4].Equals(""))
                        {
                            DateTime dt_birthday = new DateTime();
                            // The date is parsed as month/day/year and re-emitted as ISO. For
                            // example, "3/7/1990" becomes "1990-03-07". The TryParseExact result
                            // is not checked, so an unparseable non-empty value leaves the default
                            // DateTime and yields "0001-01-01".
                            DateTime.TryParseExact(arr_row[4], "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt_birthday);
                            str_birthday = dt_birthday.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        string str_wedding = "";
                        // An empty wedding field stays "", the same as Birthday, so callers can
                        // tell a missing date from a parsed one.
                        if (!arr_row[5].Equals(""))
                        {
                            DateTime dt_wedding = new DateTime();
                            DateTime.TryParseExact(arr_row[5], "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt_wedding);
                            str_wedding = dt_wedding.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        // Fields are stored as raw strings, apart from the two dates, with no
                        // trimming or unquoting, so any quote characters in the CSV stay in the
                        // values.
                        Dictionary<string, dynamic> dic_data = new Dictionary<string, dynamic>() {
                            { "MinistryCode", str_ministry_code },
                            { "LastName", arr_row[0] },
                            { "FirstName", arr_row[1] },
                            { "MiddleName", arr_row[2] },
                            { "NickName", arr_row[3] },
                            { "Birthday", str_birthday },
                            { "Wedding", str_wedding },
                            { "MemberID", arr_row[6] },
                            { "RFIDNo", arr_row[7] },
                            { "Gender", arr_row[8] },
                            { "ServiceCode", arr_row[9] },
                            { "AreaFullName", arr_row[10] }
                        };

                        lis_data.Add(dic_data);
                    }
                }

                return lis_data;
            }
            catch (WebException ex)
            {
                Console.WriteLine("GetMembers(): " + ex.Message);
                throw new ArgumentException("Please check your internet connection.", "3");
            }
            catch (ArgumentException ex)
            {
                // Keeps the code "0" raised for a failed write, instead of wrapping it a second
                // time.
                throw ex;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("GetMembers(): " + ex.Message);
                throw new ArgumentException("Unknown error encountered.", "0");
            }
        }

        /// <summary>
        /// Convenience overload that supplies throwaway progress variables for callers that don't
        /// track the download.
        /// </summary>
        public List<Dictionary<string, dynamic>> GetPhotos()
        {
            int int_current_byte_position = 0;
            bool boo_is_done = false;

            // Both variables are local, so their final values are discarded once the overload
            // returns.
            return GetPhotos(ref int_current_byte_position, ref boo_is_done);
        }

        /// <summary>
        /// Downloads all photos as a zip and returns one dictionary per file, holding MemberID,
        /// MinistryCode and the raw image bytes. int_current_byte_position is increased by every
        /// byte received and is added to whatever value the caller passes in. boo_is_done is set to
        /// true when the method ends, whether it succeeds or throws.
        /// </summary>
        public List<Dictionary<string, dynamic>> GetPhotos(ref int int_current_byte_position, ref bool boo_is_done)
        {
            List<Dictionary<string, dynamic>> lis_data = new List<Dictionary<string, dynamic>>();
            MemoryStream memstream_result = new MemoryStream();

            try
            {
                HttpWebRequest httpreq_res;

                // The match is an exact string comparison, trailing slash included and
                // case-sensitive. Only these two base URLs use the acs export page; every other
                // base uses the rfid one.
                if (str_database_url.Equals("https://www.youth-records.example/") || str_database_url.Equals("https://www.kids-records.example/"))
                {
                    httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "acs/exportphotos.aspx");
                }
                else
                {
                    httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "rfid/rfid_exportphotos.aspx");
                }
                
                httpreq_res.Method = "GET";
                httpreq_res.CookieContainer = ccon_session;
                HttpWebResponse httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                StreamReader streamr = new StreamReader(httpres_res.GetResponseStream());
                string str_res = streamr.ReadToEnd();
                streamr.Close();
                
                HtmlWeb web_html = new HtmlWeb();
                // Used only as a parser; LoadHtml on the next line replaces what this request
                // loaded.
                HtmlDocument doc_html = web_html.Load(str_database_url + "default.aspx");
                doc_html.LoadHtml(str_res);

                string str___VIEWSTATE = doc_html.DocumentNode.SelectSingleNode("//input[@name='__VIEWSTATE']").GetAttributeValue("value", "");
                string str___VIEWSTATEGENERATOR = doc_html.DocumentNode.SelectSingleNode("//input[@name='__VIEWSTATEGENERATOR']").GetAttributeValue("value", "");
                string str___EVENTVALIDATION = doc_html.DocumentNode.SelectSingleNode("//input[@name='__EVENTVALIDATION']").GetAttributeValue("value", "");
                string str_btnGO = doc_html.DocumentNode.SelectSingleNode("//input[@name='btnGO']").GetAttributeValue("value", "");

                // Area id scraped from the head of the photo export page, as in the other methods.
                string str_html_head = doc_html.DocumentNode.SelectSingleNode("//head").InnerHtml;
                str_html_head = str_html_head.Substring(str_html_head.IndexOf("areaid: \"") + 9);
                str_html_head = str_html_head.Substring(0, str_html_head.IndexOf("\""));

                int int_area_id = Convert.ToInt32(str_html_head);

                // The same page is chosen again for the POST, because the hidden fields are only
                // valid for the page they came from.
                if (str_database_url.Equals("https://www.youth-records.example/") || str_database_url.Equals("https://www.kids-records.example/"))
                {
                    httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "acs/exportphotos.aspx");
                }
                else
                {
                    httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "rfid/rfid_exportphotos.aspx");
                }
                
                httpreq_res.ContentType = "application/x-www-form-urlencoded";
                httpreq_res.Method = "POST";
                httpreq_res.CookieContainer = ccon_session;
                // Timeout covers the wait for GetRequestStream and GetResponse: 30 minutes, that
                // is 1,800,000 ms. Reads from the response stream are governed by ReadWriteTimeout
                // instead, which is left at its default.
                httpreq_res.Timeout = (int) TimeSpan.FromMinutes(30).TotalMilliseconds;

                StreamWriter streamw_export = new StreamWriter(httpreq_res.GetRequestStream());
                string str_export_req = "__VIEWSTATE=" + WebUtility.UrlEncode(str___VIEWSTATE) +
                    "&__VIEWSTATEGENERATOR=" + WebUtility.UrlEncode(str___VIEWSTATEGENERATOR) +
                    "&__EVENTVALIDATION=" + WebUtility.UrlEncode(str___EVENTVALIDATION) +
                    "&btnGO=" + WebUtility.UrlEncode(str_btnGO) +
                    "&txtAreaID=" + WebUtility.UrlEncode(int_area_id.ToString()) +
                    "&chkAll=true";

                try
                {
                    streamw_export.Write(str_export_req);
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine("GetPhotos(): " + ex.Message);
                    throw new ArgumentException("Unknown error encountered.", "0");
                }
                finally
                {
                    streamw_export.Close();
                }

                httpres_res = (HttpWebResponse)httpreq_res.GetResponse();

                // The whole zip is buffered in memory in 1 KB chunks before it is unpacked. The
                // final Read returns 0, which writes nothing and ends the loop.
                using (var stream = httpres_res.GetResponseStream())
                {
                    memstream_result = new MemoryStream();
                    byte[] buffer = new byte[1024];

                    int bytesRead;
                    do
                    {
                        bytesRead = stream.Read(buffer, 0, buffer.Length);
                        memstream_result.Write(buffer, 0, bytesRead);
                        // Updated after every chunk, so the ref variable holds the running byte
                        // count during the download.
                        int_current_byte_position = int_current_byte_position + bytesRead;
                    }
                    while (bytesRead > 0);

                    stream.Close();
                }

                // Rewinds to the start, because the writes left the position at the end and
                // ZipArchive reads the archive from the stream's current content.
                memstream_result.Seek(0, SeekOrigin.Begin);

                using (ZipArchive zip = new ZipArchive(memstream_result))
                {
                    foreach (ZipArchiveEntry zipEntry in zip.Entries)
                    {
                        // A folder entry has an empty name and no photo.
                        if (zipEntry.Name == "")
                        {
                            continue;
                        }

                        using Stream zipStream = zipEntry.Open();
                        // Each entry is copied fully into a byte array, so the photos stay usable
                        // after the archive and the streams are disposed.
                        byte[] bytes;

                        using (MemoryStream memStream = new MemoryStream())
                        {
                            zipStream.CopyTo(memStream);
                            bytes = memStream.ToArray();
                        }

                        // The member id is the entry's file name without its extension. For
                        // example, "A123.jpg" gives "A123". Only the final name segment is used,
                        // so files in sub-folders are flattened.
                        Dictionary<string, dynamic> dic_data = new Dictionary<string, dynamic>() {
                            { "MemberID", Path.GetFileNameWithoutExtension(zipEntry.Name) },
                            { "MinistryCode", str_ministry_code },
                            { "Photo", bytes }
                        };

                        lis_data.Add(dic_data);
                    }
                }

                httpreq_res = null;

                return lis_data;
            }
            catch (WebException ex)
            {
                Console.WriteLine("GetPhotos(): " + ex.Message);
                throw new ArgumentException("Please check your internet connection.", "3");
            }
            catch (ArgumentException ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("GetPhotos(): " + ex.Message);
                throw new ArgumentException("Unknown error encountered.", "0");
            }
            finally
            {
                // This runs on success and on failure alike, so a caller waiting on boo_is_done is
                // never left waiting. ZipArchive has already disposed the stream by this point,
                // and closing it again has no effect.
                boo_is_done = true;
                memstream_result.Close();
            }
        }

        /// <summary>
        /// Lists the activities the ACTIVITY JSON endpoint returns for the user's own area. Each
        /// row keeps the server id as OGDActivityID, the display text as Text, and the ministry
        /// code.
        /// </summary>
        public List<Dictionary<string, dynamic>> GetActivities()
        {
            List<Dictionary<string, dynamic>> lis_data = new List<Dictionary<string, dynamic>>();

            try
            {
                HtmlWeb web_html = new HtmlWeb();
                // Used only as a parser; LoadHtml below replaces its content with the export page.
                HtmlDocument doc_html = web_html.Load(str_database_url + "default.aspx");

                HttpWebRequest httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "rfid/rfid_exportmembers.aspx");
                httpreq_res.Method = "GET";
                httpreq_res.CookieContainer = ccon_session;
                HttpWebResponse httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                StreamReader streamr = new StreamReader(httpres_res.GetResponseStream());
                string str_res = streamr.ReadToEnd();
                streamr.Close();

                doc_html.LoadHtml(str_res);

                // Area id found through the same `areaid: "` head marker used by the other
                // methods.
                string str_html_head = doc_html.DocumentNode.SelectSingleNode("//head").InnerHtml;

                str_html_head = str_html_head.Substring(str_html_head.IndexOf("areaid: \"") + 9);
                str_html_head = str_html_head.Substring(0, str_html_head.IndexOf("\""));

                int int_area_id = Convert.ToInt32(str_html_head);

                // The key is sent empty, so no search text narrows the list; the server decides
                // what an empty key returns.
                httpreq_res = (HttpWebRequest)WebRequest.Create(str_database_url + "_json.aspx?fn=ACTIVITY&areaid=" + int_area_id + "&key=");
                httpreq_res.Method = "GET";
                httpreq_res.CookieContainer = ccon_session;
                httpres_res = (HttpWebResponse)httpreq_res.GetResponse();
                streamr = new StreamReader(httpres_res.GetResponseStream());
                str_res = streamr.ReadToEnd();
                streamr.Close();

                // The response must be an object with a "results" array of id/text items;
                // otherwise the dynamic access throws and the call fails with code "0".
                dynamic dyn_json = JsonConvert.DeserializeObject(str_res);
                foreach (dynamic row in dyn_json.results)
                {
                    Dictionary<string, dynamic> item = new Dictionary<string, dynamic>();
                    item.Add("OGDActivityID", (string)row.id);
                    item.Add("Text", (string)row.text);
                    item.Add("MinistryCode", str_ministry_code);
                    lis_data.Add(item);
                }

                return lis_data;
            }
            catch (WebException ex)
            {
                Console.WriteLine("GetActivities(): " + ex.Message);
                throw new ArgumentException("Please check your internet connection.", "3");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("GetActivities(): " + ex.Message);
                throw new ArgumentException("Unknown error encountered.", "0");
            }
        }

        /// <summary>
        /// Uploads attendance for one activity as a CSV file posted to the import page, then writes
        /// the server's history text into str_result and returns true. Every failure throws
        /// ArgumentException instead of returning false. An int_area_id of 0 means the id is
        /// scraped from the import page. int_ogd_activity_id is sent exactly as given, so 0 is sent
        /// as "0". boo_known_data_only drops attendees whose LastName is empty.
        /// </summary>
        public bool SaveAttendance(Dictionary<string, dynamic> dic_activity_data, List<Dictionary<string, dynamic>> lis_attendance_data, ref string str_result, int int_area_id = 0, int int_ogd_activity_id = 0, bool boo_known_data_only = false)
        {
            try
            {
                HtmlWeb web_html = new HtmlWeb();
                HtmlDocument doc_html_import = web_html.Load(str_database_url + "rfid/rfid_importattendancebyactivity.aspx");

                // The import page is fetched with the session cookies for its hidden fields, its
                // button value and, when needed, the area id.
                HttpWebRequest httpreq_import = (HttpWebRequest)WebRequest.Create(str_database_url + "rfid/rfid_importattendancebyactivity.aspx");
                httpreq_import.Method = "GET";
                httpreq_import.CookieContainer = ccon_session;
                HttpWebResponse httpres_import_res = (HttpWebResponse)httpreq_import.GetResponse();
                StreamReader streamr = new StreamReader(httpres_import_res.GetResponseStream());
                string str_import_res = streamr.ReadToEnd();
                streamr.Close();

                doc_html_import.LoadHtml(str_import_res);

                string str___VIEWSTATE = doc_html_import.DocumentNode.SelectSingleNode("//input[@name='__VIEWSTATE']").GetAttributeValue("value", "");
                string str___VIEWSTATEGENERATOR = doc_html_import.DocumentNode.SelectSingleNode("//input[@name='__VIEWSTATEGENERATOR']").GetAttributeValue("value", "");
                string str___EVENTVALIDATION = doc_html_import.DocumentNode.SelectSingleNode("//input[@name='__EVENTVALIDATION']").GetAttributeValue("value", "");
                string str_btnImport = doc_html_import.DocumentNode.SelectSingleNode("//input[@name='btnImport']").GetAttributeValue("value", "");

                // The area id is scraped from the import page's head here, whereas the read
                // methods use the member export page.
                if (int_area_id == 0)
                {
                    string str_html_head = doc_html_import.DocumentNode.SelectSingleNode("//head").InnerHtml;
                    str_html_head = str_html_head.Substring(str_html_head.IndexOf("areaid: \"") + 9);
                    str_html_head = str_html_head.Substring(0, str_html_head.IndexOf("\""));

                    int_area_id = Convert.ToInt32(str_html_head);
                }

                string str_import_activity_data;
                // The activity is packed into one field as Name*Type*Start*End*Venue, with both
                // dates written as MM/dd/yyyy. PrepareString turns any '*' in the text into a
                // space, so the separators stay unambiguous. Convert.ToDateTime parses a string
                // value with the current culture and passes a DateTime value through unchanged.
                str_import_activity_data = PrepareString(dic_activity_data["Name"].ToString()) + "*"
                        + PrepareString(dic_activity_data["ActivityType"].ToString()) + "*"
                        + Convert.ToDateTime(dic_activity_data["DateStart"]).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "*"
                        + Convert.ToDateTime(dic_activity_data["DateEnd"]).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "*"
                        + PrepareString(dic_activity_data["Venue"].ToString());

                string str_import_attendance_data;
                // Header row of the uploaded CSV. Every data row repeats the whole packed activity
                // field in its first column.
                str_import_attendance_data = "ACTIVITY,MEMBERIDNO,RFIDNO,LASTNAME,FIRSTNAME,MIDDLENAME,NICKNAME,TIMESTAMP,SERVICE,AREA\r\n";
                foreach (Dictionary<string, dynamic> dic_attendee_data in lis_attendance_data)
                {
                    // The condition reduces to "not filtering, or LastName is not empty". The
                    // check uses ToString, so each attendee needs a non-null LastName entry.
                    if (!boo_known_data_only || (boo_known_data_only && !dic_attendee_data["LastName"].ToString().Equals("")))
                    {
                        // Text fields go through PrepareString so their commas cannot add columns.
                        // RFIDNo and DateCreated are appended through their dynamic ToString form
                        // without that step. Each row ends with CRLF, matching the header.
                        str_import_attendance_data = str_import_attendance_data + str_import_activity_data + ","
                        + PrepareString(dic_attendee_data["MemberID"].ToString()) + ","
                        + dic_attendee_data["RFIDNo"] + ","
                        + PrepareString(dic_attendee_data["LastName"].ToString()) + ","
                        + PrepareString(dic_attendee_data["FirstName"].ToString()) + ","
                        + PrepareString(dic_attendee_data["MiddleName"].ToString()) + ","
                        + PrepareString(dic_attendee_data["NickName"].ToString()) + ","
                        + dic_attendee_data["DateCreated"] + ","
                        + PrepareString(dic_attendee_data["ServiceCode"].ToString()) + ","
                        + PrepareString(dic_attendee_data["AreaFullName"].ToString())
                        + "\r\n";
                    }
                }

                // Encoding.ASCII writes any character outside ASCII as '?', so an accented letter
                // in a name reaches the server as '?'.
                byte[] ascii_import_data = Encoding.ASCII.GetBytes(str_import_attendance_data);
                // The boundary is built from the current tick count in hex, which makes it
                // unlikely to occur inside any part's content.
                string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                // Each boundary line starts with CRLF, which ends the previous part's content.
                // Written first, it puts an empty preamble line ahead of the first part.
                byte[] boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                httpreq_import = (HttpWebRequest)WebRequest.Create(str_database_url + "rfid/rfid_importattendancebyactivity.aspx");
                httpres_import_res = null;
                streamr = null;
                httpreq_import.UserAgent = "Attendance Capture Software v2.0";
                httpreq_import.ContentType = "multipart/form-data; boundary=" + boundary;
                httpreq_import.Method = "POST";
                httpreq_import.CookieContainer = ccon_session;
                // Five-minute timeout (300,000 ms) for getting the request stream and the response
                // to the upload.
                httpreq_import.KeepAlive = true;
                httpreq_import.Timeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
                Stream rs = httpreq_import.GetRequestStream();

                // The template has no trailing CRLF, because the next boundarybytes write supplies
                // the line break that ends the value.
                string formitemTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                rs.Write(boundarybytes, 0, boundarybytes.Length);

                // The hidden fields are sent raw, not url-encoded, because multipart parts carry
                // their values as plain content.
                string __VIEWSTATE = string.Format(formitemTemplate, "__VIEWSTATE", str___VIEWSTATE);
                byte[] __VIEWSTATEbytes = Encoding.UTF8.GetBytes(__VIEWSTATE);
                rs.Write(__VIEWSTATEbytes, 0, __VIEWSTATEbytes.Length);
                rs.Write(boundarybytes, 0, boundarybytes.Length);

                string __VIEWSTATEGENERATOR = string.Format(formitemTemplate, "__VIEWSTATEGENERATOR", str___VIEWSTATEGENERATOR);
                byte[] __VIEWSTATEGENERATORbytes = Encoding.UTF8.GetBytes(__VIEWSTATEGENERATOR);
                rs.Write(__VIEWSTATEGENERATORbytes, 0, __VIEWSTATEGENERATORbytes.Length);
                rs.Write(boundarybytes, 0, boundarybytes.Length);

                string __EVENTVALIDATION = string.Format(formitemTemplate, "__EVENTVALIDATION", str___EVENTVALIDATION);
                byte[] __EVENTVALIDATIONbytes = Encoding.UTF8.GetBytes(__EVENTVALIDATION);
                rs.Write(__EVENTVALIDATIONbytes, 0, __EVENTVALIDATIONbytes.Length);
                rs.Write(boundarybytes, 0, boundarybytes.Length);

                string AreaID = string.Format(formitemTemplate, "txtAreaID", int_area_id.ToString());
                byte[] AreaIDbytes = Encoding.UTF8.GetBytes(AreaID);
                rs.Write(AreaIDbytes, 0, AreaIDbytes.Length);
                rs.Write(boundarybytes, 0, boundarybytes.Length);

                // The activity id is sent as a plain form field, separate from the activity data
                // packed into each CSV row.
                string ActivityID = string.Format(formitemTemplate, "txtActivityID", int_ogd_activity_id.ToString());
                byte[] ActivityIDbytes = Encoding.UTF8.GetBytes(ActivityID);
                rs.Write(ActivityIDbytes, 0, ActivityIDbytes.Length);
                rs.Write(boundarybytes, 0, boundarybytes.Length);

                string btnImport = string.Format(formitemTemplate, "btnImport", str_btnImport);
                byte[] btnImportbytes = Encoding.UTF8.GetBytes(btnImport);
                rs.Write(btnImportbytes, 0, btnImportbytes.Length);
                rs.Write(boundarybytes, 0, boundarybytes.Length);

                // The file part is named txtFile and has a fixed file name and the text/csv type.
                // Its content is the ASCII bytes of the CSV built above.
                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n" + "Content-Type: {2}\r\n\r\n";
                string header = string.Format(headerTemplate, "txtFile", "__file_for_upload.csv", "text/csv");
                byte[] headerbytes = Encoding.UTF8.GetBytes(header);
                rs.Write(headerbytes, 0, headerbytes.Length);
                rs.Write(ascii_import_data, 0, ascii_import_data.Length);

                // The closing delimiter ends with "--", and the server treats it as the end of the
                // multipart body.
                byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                rs.Write(trailer, 0, trailer.Length);
                // The request stream must be closed before GetResponse; an unclosed body would
                // keep the server waiting for more bytes.
                rs.Close();

                WebResponse wresp = null;
                // Errors while waiting for or reading the reply are handled here, so they come
                // back as "Client timeout." or "Unknown error encountered.", both with code "0",
                // rather than the outer code "3".
                try
                {
                    wresp = httpreq_import.GetResponse();
                    streamr = new StreamReader(wresp.GetResponseStream());
                    str_import_res = streamr.ReadToEnd();
                    streamr.Close();

                    doc_html_import.LoadHtml(str_import_res);
                    // The result is the raw inner HTML of the txtHistory textarea. If the page has
                    // no such textarea, a NullReferenceException lands in the handler below and
                    // gives code "0".
                    str_result = doc_html_import.DocumentNode.SelectSingleNode("//textarea[@name='txtHistory']").InnerHtml;
                }
                catch (WebException ex)
                {
                    Console.WriteLine("SaveAttendance(): " + ex.Message);
                    if (wresp != null)
                    {
                        wresp.Close();
                        wresp = null;
                    }

                    // Only a timeout waiting for the response gets its own message; the code is
                    // still "0".
                    if (ex.Status == WebExceptionStatus.Timeout)
                    {
                        throw new ArgumentException("Client timeout.", "0");
                    }
                    else
                    {
                        throw new ArgumentException("Unknown error encountered.", "0");
                    }
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine("SaveAttendance(): " + ex.Message);
                    if (wresp != null)
                    {
                        wresp.Close();
                        wresp = null;
                    }
                    throw new ArgumentException("Unknown error encountered.", "0");
                }
                finally
                {
                    httpreq_import = null;
                }

                return true;
            }
            catch (WebException ex)
            {
                // Reached by WebExceptions thrown before the upload reply, such as the first GET
                // or opening the request stream.
                Console.WriteLine("SaveAttendance(): " + ex.Message);
                throw new ArgumentException("Please check your internet connection.", "3");
            }
            catch (ArgumentException ex)
            {
                // Passes on the ArgumentExceptions from the inner handlers so they keep their
                // message and code.
                throw ex;
            }
            catch (System.Exception ex)
            {
                // Unlike the other handlers, this one logs the whole exception, stack trace
                // included, not just its message.
                Console.WriteLine("SaveAttendance(): " + ex);
                throw new ArgumentException("Unknown error encountered.", "0");
            }
        }

        /// <summary>
        /// Neutralises the characters that the CSV and the packed activity field treat as
        /// delimiters or quotes. ' and " become `, a comma becomes |, and * becomes a space. For
        /// example, `Ann "Jo", Lee*` becomes "Ann `Jo`| Lee ". The string's length never changes.
        /// </summary>
        private string PrepareString(string str_data)
        {
            return str_data.Replace('\'', '`').Replace('"', '`').Replace(',', '|').Replace('*', ' ');
        }
    }
}
