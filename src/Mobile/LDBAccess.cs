/*
 * Looks up single values in the local database by loading a whole table through the shared
 * ldacc_database and scanning it for the first matching row. Each lookup opens the connection and
 * swallows any error from that call. It then reads, closes the connection the same way, and
 * returns an empty string when nothing matches. Because every lookup closes the connection,
 * calling one between a caller's own OpenConnection and CloseConnection leaves the caller with a
 * closed connection.
 */
using BusinessLogic;
using Mobile;
using System;
using System.Collections.Generic;

namespace Mobile
{
    class LDBAccess
    {
        /// <summary>
        /// Static and unassigned here; ldacc_database must be set before any lookup, or the table
        /// read throws NullReferenceException outside the swallowing try.
        /// </summary>
        public static LocalDataAccess ldacc_database;
        public static LocalDataAccess ldacc_photos;

        #region Methods
        public static string GetActivityName(string str_activity_type_id)
        {
            string str_activity_name = "";
            try
            {
                ldacc_database.OpenConnection();
            }
            catch { }

            List<Dictionary<string, Object>> lis_dics = ldacc_database.GetActivityTypes();
            foreach (var item in lis_dics)
            {
                // Both sides go through Convert.ToInt32, so an id of "07" matches row 7, while a
                // non-numeric id throws FormatException, which is not caught.
                if (Convert.ToInt32(item["ID"].ToString()) == Convert.ToInt32(str_activity_type_id))
                {
                    str_activity_name = item["Name"].ToString();
                    break;
                }
            }

            try
            {
                ldacc_database.CloseConnection();
            }
            catch { }

            return str_activity_name;
        }

        public static string GetAreaName(int int_areaID)
        {
            string str_area_name = "";
            try
            {
                ldacc_database.OpenConnection();
            }
            catch { }


            List<Dictionary<string, Object>> lis_dics = ldacc_database.GetAreas();
            foreach (var item in lis_dics)
            {
                if (Convert.ToInt32(item["ID"].ToString()) == int_areaID)
                {
                    str_area_name = item["Name"].ToString();
                    break;
                }
            }

            try
            {
                ldacc_database.CloseConnection();
            }
            catch { }

            return str_area_name;
        }

        public static string GetAreaFullName(int int_areaID)
        {
            string str_area_full_name = "";
            try
            {
                ldacc_database.OpenConnection();
            }
            catch { }

            List<Dictionary<string, Object>> lis_dics = ldacc_database.GetAreas();
            foreach (var item in lis_dics)
            {
                if (Convert.ToInt32(item["ID"].ToString()) == int_areaID)
                {
                    // Same scan as GetAreaName, but returns the FullName column.
                    str_area_full_name = item["FullName"].ToString();
                    break;
                }
            }

            try
            {
                ldacc_database.CloseConnection();
            }
            catch { }

            return str_area_full_name;
        }

        public static string GetMemberSystemID(string str_member_id)
        {
            string str_systemID = "";
            try
            {
                ldacc_database.OpenConnection();
            }
            catch { }

            // Only a row whose MemberID equals the argument exactly, case included, is taken from
            // the query result; other returned rows are ignored.
            List<Dictionary<string, Object>> lis_dics = ldacc_database.GetMembers(str_member_id, "", "", "", 25, 0);
            foreach (var item in lis_dics)
            {
                if (item["MemberID"].ToString() == str_member_id)
                {
                    str_systemID = item["ID"].ToString();
                    break;
                }
            }

            try
            {
                ldacc_database.CloseConnection();
            }
            catch { }

            return str_systemID;
        }

        public static string GetMinistryID(string str_ministry_code)
        {
            string str_systemID = "";
            try
            {
                ldacc_database.OpenConnection();
            }
            catch { }

            List<Dictionary<string, Object>> lis_dics = ldacc_database.GetMinistries();
            foreach (var item in lis_dics)
            {
                // Exact string comparison, so the code's case must agree with the stored Code.
                if (item["Code"].ToString() == str_ministry_code)
                {
                    str_systemID = item["ID"].ToString();
                    break;
                }
            }

            try
            {
                ldacc_database.CloseConnection();
            }
            catch { }

            return str_systemID;
        }
        #endregion
    }
}
