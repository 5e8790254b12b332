using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Core.Tests
{
    /// <summary>
    /// A browser session on the running site (CORE_BASE_URL, by default http://127.0.0.1:5080):
    /// cookies kept, redirects followed, forms posted with the anti-forgery token of their page.
    /// </summary>
    public class Site
    {
        public const string AdminUser = "admin@mirolix.cl";
        public const string AdminPassword = "Admin.2026";
        public const string AdminCompany = "1";

        private const string TokenPattern = "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"";

        private readonly HttpClient client;

        public Site()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true };
            string baseUrl = Environment.GetEnvironmentVariable("CORE_BASE_URL") ?? "http://127.0.0.1:5080";
            client = new HttpClient(handler) { BaseAddress = new Uri(baseUrl), Timeout = TimeSpan.FromMinutes(2) };
        }

        /// <summary>
        /// A session of the administrator with the seeded company picked.
        /// </summary>
        public static async Task<Site> Administrator()
        {
            var site = new Site();
            await site.SignIn(AdminUser, AdminPassword);
            await site.Get("/Core/Users/ChangeCompany?IdCompany=" + AdminCompany);
            return site;
        }

        public Task<HttpResponseMessage> SignIn(string user, string password)
        {
            return PostForm("/Account/Login", "/Account/Login", new Dictionary<string, string> { ["UserName"] = user, ["Password"] = password });
        }

        public async Task<string> Get(string url)
        {
            HttpResponseMessage response = await client.GetAsync(url);
            string text = await Text(response);
            Assert.True(response.IsSuccessStatusCode, $"GET {url}: {(int)response.StatusCode} {text}");
            return text;
        }

        public Task<HttpResponseMessage> GetResponse(string url)
        {
            return client.GetAsync(url);
        }

        public Task<HttpResponseMessage> Post(string url, HttpContent content)
        {
            return client.PostAsync(url, content);
        }

        /// <summary>
        /// Posts the fields to action, with the anti-forgery token of the form at page when it has one.
        /// </summary>
        public async Task<HttpResponseMessage> PostForm(string page, string action, IEnumerable<KeyValuePair<string, string>> fields)
        {
            var body = new List<KeyValuePair<string, string>>(fields);
            Match token = Regex.Match(await Get(page), TokenPattern);
            if (token.Success)
                body.Add(new KeyValuePair<string, string>("__RequestVerificationToken", token.Groups[1].Value));
            return await client.PostAsync(action, new FormUrlEncodedContent(body));
        }

        public async Task<string> PostFormText(string page, string action, IEnumerable<KeyValuePair<string, string>> fields)
        {
            return await Text(await PostForm(page, action, fields));
        }

        /// <summary>
        /// Calls an action that changes data as core.js does: a POST with the token of page, the values in url.
        /// </summary>
        public Task<string> PostAjax(string page, string url)
        {
            return PostFormText(page, url, new Dictionary<string, string>());
        }

        /// <summary>
        /// The texts of the cells of the .xlsx that url answers (its shared strings).
        /// </summary>
        public async Task<string> ExcelStrings(string url)
        {
            byte[] bytes = await (await client.GetAsync(url)).Content.ReadAsByteArrayAsync();
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(bytes, 0, 2));
            using var zip = new ZipArchive(new MemoryStream(bytes));
            using var reader = new StreamReader(zip.GetEntry("xl/sharedStrings.xml").Open());
            return reader.ReadToEnd();
        }

        /// <summary>
        /// The answer's text with its HTML entities decoded (Razor encodes "ñ" as "&#241;").
        /// </summary>
        public static async Task<string> Text(HttpResponseMessage response)
        {
            return WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The id that a list page links to for the row that shows text (first Id= after it).
        /// </summary>
        public static string IdAfter(string html, string text, string parameter = "Id")
        {
            int at = html.IndexOf(text, StringComparison.Ordinal);
            Assert.True(at >= 0, $"'{text}' not in the page");
            Match match = new Regex(parameter + "=([^\"&']+)").Match(html, at);
            Assert.True(match.Success, $"no {parameter}= after '{text}'");
            return WebUtility.UrlDecode(match.Groups[1].Value);
        }

        public static string Unique(string prefix)
        {
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }
    }
}
