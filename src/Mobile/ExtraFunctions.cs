/*
 * Converts raw activity rows into dictionaries with Name, Venue, Start_Date, End_Date,
 * OGDActivityID and MinistryCode, and unpacks a downloaded zip of photos into one row per member.
 * Both activity parsers expect Text shaped like "Name at Venue (MM/dd/yyyy - MM/dd/yyyy)". They
 * differ in how they treat rows that fail to parse. SplitOGDActivities drops those rows, along
 * with activities that started before today. ParseOGDActivities keeps them with placeholder
 * values.
 */
using BusinessLogic;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace Mobile
{
    class ExtraFunctions
    {
        #region Methods
        public static List<Dictionary<string, Object>> SplitOGDActivities(List<Dictionary<string, Object>> lis_source)
        {
            List<Dictionary<string, Object>> lis_activities = new List<Dictionary<string, object>>();

            foreach (var item in lis_source)
            {
                Dictionary<string, Object> dic_temp = new Dictionary<string, Object>();
                try
                {
                    // Trace for "Retreat at Hall (A - B)": splitting on " at " gives "Retreat" and
                    // "Hall (A - B)"; splitting that on '(' gives "Hall " (kept as Venue with its
                    // trailing space) and "A - B)"; splitting on '-' gives "A " and " B)". Text
                    // with no " at ", '(' or '-' leaves too few parts, and the indexing throws
                    // into the catch.
                    string[] text = item["Text"].ToString().Split(new string[] { " at " }, StringSplitOptions.None);

                    dic_temp.Add("Name", text[0]);

                    text = text[1].Split('(');

                    dic_temp.TryAdd("Venue", text[0]);

                    text = text[1].Split('-');

                    DateTime date_start = System.DateTime.ParseExact(text[0].Trim(), "MM/dd/yyyy",
                                                CultureInfo.InvariantCulture);

                    // A parsed date has a midnight time, so a start of yesterday is below now
                    // minus one day at any moment after midnight; in effect only activities
                    // starting today or later survive.
                    if (date_start < DateTime.Now.AddDays(-1))
                        throw new Exception("activity start date is below the date today");

                    // Removes only the final character, which must be the ')'; a trailing space
                    // after it would leave the parenthesis in place and fail the parse.
                    string str_temp_date = text[1].Substring(0, text[1].Length - 1); //remove the ) last character
                    str_temp_date = str_temp_date.Trim();
                    DateTime date_end = System.DateTime.ParseExact(str_temp_date, "MM/dd/yyyy",
                                                CultureInfo.InvariantCulture);

                    dic_temp.TryAdd("Start_Date", date_start);
                    dic_temp.TryAdd("End_Date", date_end);
                }
                catch (Exception)
                {
                    // An empty dictionary marks the row as rejected for the finally block.
                    dic_temp.Clear();
                }
                finally
                {
                    if (dic_temp.Count != 0)
                    {
                        // These keys are read outside the try, so a kept row that lacks
                        // OGDActivityID or MinistryCode, or has a non-numeric id, throws out of
                        // the method and stops the whole conversion.
                        dic_temp.Add("OGDActivityID", Convert.ToInt32(item["OGDActivityID"]));
                        dic_temp.Add("MinistryCode", item["MinistryCode"].ToString());
                        lis_activities.Add(dic_temp);
                    }
                }
            }
            return lis_activities;
        }

        public static List<Dictionary<string, Object>> ParseOGDActivities(List<Dictionary<string, Object>> lis_source)
        {
            List<Dictionary<string, Object>> lis_activities = new List<Dictionary<string, object>>();

            foreach (var item in lis_source)
            {
                Dictionary<string, Object> dic_temp = new Dictionary<string, Object>();
                try
                {
                    string[] text = item["Text"].ToString().Split(new string[] { " at " }, StringSplitOptions.None);

                    dic_temp.Add("Name", text[0]);

                    text = text[1].Split('(');

                    dic_temp.TryAdd("Venue", text[0]);

                    text = text[1].Split('-');

                    DateTime date_start = System.DateTime.ParseExact(text[0].Trim(), "MM/dd/yyyy",
                                                CultureInfo.InvariantCulture);

                    string str_temp_date = text[1].Substring(0, text[1].Length - 1); //remove the ) last character
                    str_temp_date = str_temp_date.Trim();
                    DateTime date_end = System.DateTime.ParseExact(str_temp_date, "MM/dd/yyyy",
                                                CultureInfo.InvariantCulture);

                    dic_temp.TryAdd("Start_Date", date_start);
                    dic_temp.TryAdd("End_Date", date_end);
                }
                catch (Exception)
                {
                    // Instead of rejecting, the row keeps its full Text as Name, "N/A" as Venue
                    // and the current time for both dates, so every row with a Text value yields
                    // an output row.
                    dic_temp.Clear();
                    dic_temp.Add("Name", item["Text"].ToString());
                    dic_temp.Add("Venue", "N/A");
                    dic_temp.Add("Start_Date", DateTime.Now);
                    dic_temp.Add("End_Date", DateTime.Now);
                }
                finally
                {
                    if (dic_temp.Count != 0)
                    {
                        dic_temp.Add("OGDActivityID", Convert.ToInt32(item["OGDActivityID"]));
                        dic_temp.Add("MinistryCode", item["MinistryCode"].ToString());
                        lis_activities.Add(dic_temp);
                    }
                }
            }
            return lis_activities;
        }

        /// <summary>
        /// Downloads a zip and returns one row per file entry, using the entry's file name without
        /// its extension as MemberID.
        /// </summary>
        public static List<Dictionary<string, Object>> GetProxyPhotos(string str_min_code, string str_link)
        {
            List<Dictionary<string, Object>> lis_photos = new List<Dictionary<string, object>>();

            CookieContainer cookies = new CookieContainer();
            HttpWebRequest request;
            HttpWebResponse result;
            // Replaced by a new stream inside the using block before anything is written.
            MemoryStream memstream_zip = new MemoryStream();


            request = (HttpWebRequest)WebRequest.Create(str_link);
            request.Method = "GET";
            request.CookieContainer = cookies;

            // One GetResponse call; a request cannot be sent twice.
            result = (HttpWebResponse)request.GetResponse();
            //Response is a zip, so it needs to be extracted first
            using (var stream = result.GetResponseStream())
            {
                memstream_zip = new MemoryStream();

                byte[] buffer = new byte[1024];
                int bytesReceived;

                // Copies the response in 1024-byte chunks until Read returns 0, which marks the
                // end of the stream.
                do
                {
                    bytesReceived = stream.Read(buffer, 0, buffer.Length);
                    memstream_zip.Write(buffer, 0, bytesReceived);
                } while (bytesReceived > 0);

                stream.Close();
            }

            // Rewinds the buffer after writing so the archive is read from its first byte.
            memstream_zip.Seek(0, SeekOrigin.Begin);

            var zip_archive = new ZipArchive(memstream_zip);

            foreach (ZipArchiveEntry entry in zip_archive.Entries)
            {
                // A folder entry has an empty name and no photo.
                if (entry.Name == "")
                {
                    continue;
                }

                using (Stream stream_entry = entry.Open())
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    stream_entry.CopyTo(memoryStream);
                    byte[] bytes_photo = memoryStream.ToArray();

                    // An entry named photos/12345.jpg has Name 12345.jpg and gives MemberID 12345;
                    // every row gets the MinistryCode passed in.
                    Dictionary<string, object> dic_temp = new Dictionary<string, object>();
                    // Duplicate names are not filtered, so they give repeated MemberIDs.
                    dic_temp.Add("MemberID", Path.GetFileNameWithoutExtension(entry.Name));
                    dic_temp.Add("MinistryCode", str_min_code);
                    dic_temp.Add("Photo", bytes_photo);

                    lis_photos.Add(dic_temp);
                }
            }

            return lis_photos;
        }
        #endregion
    }
}
