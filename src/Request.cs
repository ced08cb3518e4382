/*
 * Helpers for web requests: an editable set of URL parameters that serializes itself, response
 * headers that stop browser caching, and resolution of app-relative paths. DisableBrowserCaching
 * needs HttpContext.Current, so it only works during a request.
 */
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace Resources
{
    /// <summary>
    /// ابزارهای درخواست وب
    /// </summary>
    public static class Request
    {
        /// <summary>
        /// مجموعه پارامترهای نشانی
        /// </summary>
        public class QueryString
        {
            private readonly NameValueCollection items;

            public QueryString() : this(new NameValueCollection()) { }

            public QueryString(NameValueCollection queryString)
            {
                // Copies the given collection, so later Add calls never change the caller's
                // collection.
                items = new NameValueCollection(queryString);
            }

            public string Get(string name)
            {
                return items.Get(name);
            }

            public void Add(string name, string value)
            {
                // Adds a value under an existing name instead of replacing it, so Add("a","1")
                // then Add("a","2") serializes as "a=1&a=2".
                items.Add(name, value);
            }

            /// <summary>
            /// name=value pairs, URL-encoded and joined by &amp;.
            /// </summary>
            public override string ToString()
            {
                StringBuilder result = new StringBuilder();
                foreach (string name in items.AllKeys)
                    foreach (string value in items.GetValues(name))
                        result.Append((result.Length == 0 ? "" : "&") + HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(value));
                return result.ToString();
            }
        }

        /// <summary>
        /// جلوگیری از نگهداری پاسخ جاری در حافظه مرورگر
        /// </summary>
        public static void DisableBrowserCaching()
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.Cache.SetNoStore();
            response.Expires = -1;
            response.AppendHeader("Pragma", "no-cache");
        }

        /// <summary>
        /// تبدیل نشانی نسبی برنامه (~/...) به نشانی مطلق
        /// </summary>
        public static string ResolveUrl(string url)
        {
            // Only "~/" paths change; in an application at /shop, "~/pay.aspx" becomes
            // "/shop/pay.aspx".
            return VirtualPathUtility.IsAppRelative(url) ? VirtualPathUtility.ToAbsolute(url) : url;
        }
    }
}
