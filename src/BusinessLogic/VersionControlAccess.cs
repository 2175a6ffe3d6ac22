/*
 * Asks a version-control web service for the latest release by sending an empty POST to a URL
 * built from fixed and constructor-supplied parts, and returns the JSON reply as a dictionary. The
 * constructor stores its three arguments in static fields, so every instance reads whatever the
 * most recent constructor call stored. Failures come back as ArgumentException whose parameter
 * name carries a code: "4" for a server error, "3" for other network failures, "0" for anything
 * else.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;


namespace BusinessLogic
{
    class VersionControlAccess
    {
        static readonly string STR_URL = "https://api.versioncontrol.example/acs_version_control/public/api/acs";
        static readonly string STR_API_ID = "1";

        static string str_platform_id = "";
        static string str_api_key = "";
        static string str_client_secret = "";

        #region Constructors/Destructor
        public VersionControlAccess(string str_platform, string str_api, string str_secret)
        {
            str_platform_id = str_platform;
            str_api_key = str_api;
            str_client_secret = str_secret;
        }
        #endregion

        public Dictionary<string, Object> GetLatestVersion()
        {
            Dictionary<string, Object> dic_parameters = new Dictionary<string, Object>();
            try
            {
                // Segments follow in the order platform id, fixed API id, API key, client secret,
                // joined by slashes; nothing is escaped, so each value lands in the path exactly
                // as given.
                var ht_request = (HttpWebRequest)WebRequest.Create(VersionControlAccess.STR_URL + "/" + str_platform_id + "/" + VersionControlAccess.STR_API_ID + "/" + str_api_key + "/" + str_client_secret);
                ht_request.ContentType = "application/json";
                ht_request.Method = "POST";
                ht_request.UserAgent = "ACSv2";
                // The POST has no body, so the length is set to zero before the response is
                // requested.
                ht_request.ContentLength = 0;

                using (var htHTTPResponse = ht_request.GetResponse() as HttpWebResponse)
                {
                    // GetResponse throws WebException on error status codes, which the catch below
                    // also reports as code "4", so this branch handles other non-200 success codes.
                    if (htHTTPResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (var stream_reader = new StreamReader(htHTTPResponse.GetResponseStream()))
                        {
                            // The whole body is read as one string and parsed as a JSON object
                            // whose property names become the dictionary keys.
                            string message = stream_reader.ReadToEnd();

                            //parse
                            dic_parameters = JsonConvert.DeserializeObject<Dictionary<string, Object>>(message);
                        }
                    }
                    else
                        throw new ArgumentException("Server error.", "4");//does not have successful resppnse. Error occured on the server.
                }
            }
            catch (WebException ex)
            {
                System.Console.WriteLine("GetLatestVersion(): " + ex.Message);
                // An error status from the server is code "4"; any other WebException is code "3".
                if (ex.Status == WebExceptionStatus.ProtocolError)
                    throw new ArgumentException("Server error.", "4");
                throw new ArgumentException("Please check your internet connection.", "3");//not able to communicate to server due to network problems
            }
            catch (ArgumentException ex)
            {
                System.Console.WriteLine("GetLatestVersion(): " + ex.Message);
                // This catch only sees the non-OK ArgumentException thrown inside the try block
                // and passes it on; an exception thrown from the WebException catch above does not
                // reach here.
                throw ex;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("GetLatestVersion(): " + ex.Message);
                throw new ArgumentException("Unknown error encountered.", "0");//unknown error
            }
            return dic_parameters;
        }

    }
}
