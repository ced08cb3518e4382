using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace Resources.Tests
{
    /// <summary>
    /// An ASP.NET application in its own domain, on a temporary site folder, that runs pages built in
    /// code through their whole life cycle, as a site would.
    /// </summary>
    public class WebHost : MarshalByRefObject
    {
        public static readonly string Site = Path.Combine(Path.GetTempPath(), "Resources.Tests." + Guid.NewGuid());
        static readonly Lazy<WebHost> instance = new Lazy<WebHost>(() =>
        {
            Directory.CreateDirectory(Path.Combine(Site, "bin"));
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(Site, "web.config"));
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(Site, "bin", Path.GetFileName(dll)));
            return (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", Site);
        });
        public static WebHost Instance { get { return instance.Value; } }

        public override object InitializeLifetimeService() { return null; }

        /// <summary>
        /// Runs the page that build makes: a GET, or a postback of the url-encoded form.
        /// </summary>
        public string Run(Func<Page> build, string form, string query = "")
        {
            StringWriter output = new StringWriter();
            HttpContext context = new HttpContext(new Request("default.aspx", query, output, form));
            HttpContext.Current = context;
            Page page = build();
            context.Handler = page;
            page.ProcessRequest(context);
            context.Response.Flush();
            return output.ToString();
        }

        /// <summary>
        /// Hands handle the request of a postback of the url-encoded form, as a page's code would.
        /// </summary>
        public string Handle(Func<HttpRequest, string> handle, string form, string query)
        {
            HttpContext context = new HttpContext(new Request("default.aspx", query, new StringWriter(), form));
            HttpContext.Current = context;
            return handle(context.Request);
        }

        /// <summary>
        /// Runs steps in the application.
        /// </summary>
        public string Call(Func<string> steps)
        {
            return steps();
        }

        /// <summary>
        /// Runs a request through the application's handlers, as WebResource.axd.
        /// </summary>
        public string Get(string path, string query, out string contentType)
        {
            StringWriter output = new StringWriter();
            Request request = new Request(path, query, output, null);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne(10000);
            contentType = request.ContentType;
            return output.ToString();
        }

        /// <summary>
        /// The postback of a rendered page: its view state and event validation, and the given fields.
        /// </summary>
        public static string PostBack(string html, string fields)
        {
            StringBuilder form = new StringBuilder(fields);
            foreach (Match hidden in Regex.Matches(html, "<input type=\"hidden\" name=\"(__VIEWSTATE|__EVENTVALIDATION)\" id=\"__[A-Z]+\" value=\"([^\"]*)\""))
                form.Append("&" + hidden.Groups[1].Value + "=" + HttpUtility.UrlEncode(hidden.Groups[2].Value));
            return form.ToString();
        }

        class Request : SimpleWorkerRequest
        {
            readonly byte[] body;
            public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
            public string ContentType;

            public Request(string page, string query, TextWriter output, string form) : base(page, query, output)
            {
                body = form == null ? null : Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override string GetKnownRequestHeader(int index)
            {
                if (body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (body != null && index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override void SendKnownResponseHeader(int index, string value)
            {
                if (index == HeaderContentType) ContentType = value;
            }
            public override void EndOfRequest() { Done.Set(); }
        }
    }
}
