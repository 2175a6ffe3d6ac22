// Stand-in for the network (not a real one): the device's routing setting. It sends the app's
// https requests to a local base URL, https://HOST/PATH to BASE/HOST/PATH, so that no app code or
// URL changes and no run reaches an outside address.
using System;
using System.Net;

namespace Device
{
    public class LocalRoute : IWebRequestCreate
    {
        static string str_base;

        /// <summary>Routes to the base URL; a later call moves the route to another base.</summary>
        public static void Register(string str_base_url)
        {
            str_base = str_base_url.TrimEnd('/') + "/";
            WebRequest.RegisterPrefix("https://", new LocalRoute());
        }

        public WebRequest Create(Uri uri) => WebRequest.CreateHttp(str_base + uri.Host + uri.PathAndQuery);
    }
}
