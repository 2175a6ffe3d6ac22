// Stand-in for the network (not a real one): the device's routing setting. It sends the app's
// https requests to a local base URL, https://HOST/PATH to BASE/HOST/PATH, so that no app code or
// URL changes and no run reaches an outside address.
using System;
using System.Net;

namespace Device
{
    public class LocalRoute : IWebRequestCreate
    {
        readonly string str_base;

        LocalRoute(string str_base_url) { str_base = str_base_url.TrimEnd('/') + "/"; }

        public static void Register(string str_base_url) => WebRequest.RegisterPrefix("https://", new LocalRoute(str_base_url));

        public WebRequest Create(Uri uri) => WebRequest.CreateHttp(str_base + uri.Host + uri.PathAndQuery);
    }
}
