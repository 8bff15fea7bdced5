using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Telerik.Lists.Tests
{
    /// <summary>
    /// A small browser: keeps cookies, follows redirects, and posts the ASP.NET form of the last
    /// page with its fields (hidden ones such as __VIEWSTATE and __EVENTVALIDATION, text boxes,
    /// text areas, checked boxes, selected options) plus the values given.
    /// </summary>
    public class SiteClient
    {
        private readonly CookieContainer cookies = new CookieContainer();
        private readonly Uri root;

        public SiteClient(string rootUrl)
        {
            this.root = new Uri(rootUrl);
        }

        /// <summary>The address of the last page, after redirects.</summary>
        public Uri Url { get; private set; }

        public HttpStatusCode Status { get; private set; }

        public string Html { get; private set; }

        /// <summary>The exception message of an ASP.NET error page, else null.</summary>
        public string Error
        {
            get
            {
                Match m = Regex.Match(this.Html ?? string.Empty, "<h2 class=\"exceptionMessage\">(.*?)</h2>", RegexOptions.Singleline);
                return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
            }
        }

        /// <summary>Gets a page; a relative path is taken from the site root ("~/" and "/" allowed).</summary>
        public HttpStatusCode Get(string path)
        {
            return Send(Resolve(path), null);
        }

        /// <summary>
        /// Posts the last page's form with its current fields, changed or added by the name/value
        /// pairs given (e.g. "user", "admin", "signIn", "Sign in" to click the button signIn); a null
        /// value leaves the field out (an unticked box); a form of enctype multipart/form-data is posted so.
        /// </summary>
        public HttpStatusCode Post(params string[] nameValues)
        {
            Match form = Regex.Match(this.Html ?? string.Empty, "<form\\b([^>]*)>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!form.Success)
                throw new InvalidOperationException("The page " + this.Url + " has no form.");
            Dictionary<string, string> fields = Fields(form.Groups[2].Value);
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                if (nameValues[i + 1] == null)
                    fields.Remove(nameValues[i]);
                else
                    fields[nameValues[i]] = nameValues[i + 1];
            string action = Attr(form.Groups[1].Value, "action");
            if (Regex.IsMatch(form.Groups[1].Value, "multipart/form-data", RegexOptions.IgnoreCase))
            {
                // A value given for a file input is sent as the content of a file of that name.
                string boundary = Guid.NewGuid().ToString("N");
                HashSet<string> files = new HashSet<string>(Regex.Matches(form.Groups[2].Value, "<input\\b[^>]*\\btype=\"file\"[^>]*>", RegexOptions.IgnoreCase).Cast<Match>().Select(m => Attr(m.Value, "name")));
                string parts = string.Concat(fields.Select(f => "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\""
                    + (files.Contains(f.Key) ? "; filename=\"" + f.Key + "\"" : string.Empty) + "\r\n\r\n" + f.Value + "\r\n"));
                return Send(string.IsNullOrEmpty(action) ? this.Url : new Uri(this.Url, action), parts + "--" + boundary + "--\r\n", "multipart/form-data; boundary=" + boundary);
            }
            string body = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? string.Empty)));
            return Send(string.IsNullOrEmpty(action) ? this.Url : new Uri(this.Url, action), body);
        }

        /// <summary>Does what __doPostBack(target, argument) does in a browser.</summary>
        public HttpStatusCode PostBack(string target, string argument, params string[] nameValues)
        {
            return Post(new[] { "__EVENTTARGET", target, "__EVENTARGUMENT", argument ?? string.Empty }.Concat(nameValues).ToArray());
        }

        /// <summary>Signs in on Login.aspx; true when the site took the user name and password.</summary>
        public bool SignIn(string user, string password)
        {
            Get("Login.aspx");
            Post("user", user, "password", password, "signIn", "Sign in");
            return this.Status == HttpStatusCode.OK && !this.Url.AbsolutePath.EndsWith("/Login.aspx", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The form name (or postback target) of the control with the ID on the last page.</summary>
        public string Field(string id)
        {
            return Regex.Match(this.Html, @"(?:name=""|__doPostBack\(&#39;)([\w$]+\$" + Regex.Escape(id) + ")[\"&]").Groups[1].Value;
        }

        /// <summary>The address of the link with the ID on the last page.</summary>
        public string Link(string id)
        {
            return HttpUtility.HtmlDecode(Regex.Match(this.Html, "id=\"[\\w]*_" + id + "\"[^>]* href=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>
        /// Creates a list with the "Create a list" link of the provider's control panel and gives
        /// its id; the browser is then on the list's add-item view.
        /// </summary>
        public string CreateList(string provider, string name)
        {
            Get("Sitefinity/Admin/Modules.aspx?module=Lists&provider=" + provider);
            Get(Link("newListButton"));
            Post(Field("listName"), name, Field("createButton"), "Create this list");
            if (this.Status != HttpStatusCode.OK || this.Error != null)
                throw new InvalidOperationException(this.Status + ": " + this.Error);
            return HttpUtility.ParseQueryString(this.Url.Query)["Param"];
        }

        private Uri Resolve(string path)
        {
            Uri absolute;
            // On Unix "/x" parses as an absolute file URI: only http addresses are taken as absolute.
            return Uri.TryCreate(path, UriKind.Absolute, out absolute) && absolute.Scheme.StartsWith("http") ? absolute : new Uri(this.root, path.TrimStart('~', '/'));
        }

        private HttpStatusCode Send(Uri url, string body, string contentType = "application/x-www-form-urlencoded")
        {
            for (int redirects = 0; ; redirects++)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.CookieContainer = this.cookies;
                request.AllowAutoRedirect = false;
                request.Timeout = 60000;
                if (body != null)
                {
                    request.Method = "POST";
                    request.ContentType = contentType;
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e)
                {
                    response = e.Response as HttpWebResponse;
                    if (response == null)
                    {
                        this.Url = url;
                        this.Html = e.Message;
                        return this.Status = 0;
                    }
                }
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    this.Url = url;
                    this.Status = response.StatusCode;
                    this.Html = reader.ReadToEnd();
                    string location = response.Headers["Location"];
                    if ((int)this.Status / 100 != 3 || location == null || redirects == 10)
                        return this.Status;
                    url = new Uri(url, location);
                    body = null;
                }
            }
        }

        private static Dictionary<string, string> Fields(string form)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(form, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string type = (Attr(input.Value, "type") ?? "text").ToLowerInvariant();
                bool isChecked = Regex.IsMatch(input.Value, "\\schecked\\b", RegexOptions.IgnoreCase);
                if (type == "hidden" || type == "text" || type == "password" || ((type == "checkbox" || type == "radio") && isChecked))
                    Add(fields, Attr(input.Value, "name"), Attr(input.Value, "value") ?? (isChecked ? "on" : string.Empty));
            }
            foreach (Match area in Regex.Matches(form, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                Add(fields, Attr(area.Groups[1].Value, "name"), HttpUtility.HtmlDecode(area.Groups[2].Value));
            foreach (Match select in Regex.Matches(form, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                MatchCollection options = Regex.Matches(select.Groups[2].Value, "<option\\b[^>]*>", RegexOptions.IgnoreCase);
                Match chosen = options.Cast<Match>().FirstOrDefault(o => Regex.IsMatch(o.Value, "\\sselected\\b", RegexOptions.IgnoreCase)) ?? options.Cast<Match>().FirstOrDefault();
                if (chosen != null)
                    Add(fields, Attr(select.Groups[1].Value, "name"), Attr(chosen.Value, "value"));
            }
            return fields;
        }

        private static void Add(Dictionary<string, string> fields, string name, string value)
        {
            if (!string.IsNullOrEmpty(name))
                fields[name] = value;
        }

        private static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, "\\s" + name + "\\s*=\\s*(\"([^\"]*)\"|'([^']*)')", RegexOptions.IgnoreCase);
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
        }
    }
}
