/*
 * Starts the server from the stubs folder on a free loopback port, with a fresh temporary data
 * folder. It waits until the server answers, then launches headless Chromium. xUnit builds one
 * Site for the "site" collection and disposes it after all of that collection's tests. Tests open
 * pages through OpenAsync and read the server's side effects straight from DataDir: pings.log, the
 * outbox folder and blob files. They change the Facebook login by rewriting facebook.json.
 * Parallel runs are turned off because every test shares this server, its files and its running
 * counts.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using PuppeteerSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanneVan.Tests
{
    /// <summary>
    /// The served site for the tests: the server stand-in on a free loopback port with its own data folder,
    /// and a headless Chromium that opens its pages as a user would.
    /// </summary>
    public class Site : IAsyncLifetime
    {
        /// <summary>
        /// Passed to the server on its command line.
        /// </summary>
        public const string AdminPassword = "test-admin-password";
        /// <summary>
        /// A new Guid per Site keeps each run's files apart, and DisposeAsync deletes the folder.
        /// </summary>
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "lannevan-tests-" + Guid.NewGuid().ToString("N"));
        public string Url { get; private set; }
        public IBrowser Browser { get; private set; }
        private Process _server;

        public async Task InitializeAsync()
        {
            // Binding to port 0 makes the OS pick a free port. The listener is stopped at once so
            // the server can bind that same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            // Walks up from the test binary folder until a parent holds a "stubs" folder.
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            // The server build matches the test build, judged by whether the test folder path
            // contains "Release".
            string config = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
            string server = Path.Combine(root, "stubs", "Server", "bin", config, "net10.0", "Server.dll");
            _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --Port={port} --DataDir=\"{DataDir}\" --AdminPassword={AdminPassword}")
            {
                WorkingDirectory = Path.GetDirectoryName(server),
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The redirected output is read asynchronously and dropped, so the server never stalls
            // on a full pipe.
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            using var http = new HttpClient();
            // Polls /fbsdk.js every 200 ms until it succeeds. The filter stops catching at i =
            // 150, so after 150 waits (about 30 s) the last failure propagates and setup fails.
            for (int i = 0; ; i++)
            {
                try { (await http.GetAsync(Url + "/fbsdk.js")).EnsureSuccessStatusCode(); break; }
                catch (Exception) when (i < 150) { await Task.Delay(200); }
            }
            // Chromium must be installed at /usr/bin/chromium.
            Browser = await Puppeteer.LaunchAsync(new LaunchOptions
            {
                Headless = true,
                ExecutablePath = "/usr/bin/chromium",
                Args = new[] { "--no-sandbox", "--disable-gpu", "--no-first-run", "--disable-background-networking",
                    "--disable-component-update", "--disable-sync" }
            });
        }

        public async Task DisposeAsync()
        {
            // Closes the browser, then the server (Kill(true) also ends its child processes), then
            // deletes the data folder.
            await Browser.CloseAsync();
            _server.Kill(true);
            Directory.Delete(DataDir, true);
        }

        /// <summary>
        /// Opens a page of the site in a fresh browser profile; console errors are collected into errors.
        /// The beta form is kept away unless betaForm.
        /// </summary>
        public async Task<IPage> OpenAsync(string path, List<string> errors = null, bool betaForm = false)
        {
            // A new browser context per page gives each test its own cookies, localStorage and
            // sessionStorage, so stored state such as the beta-form email stays with that page.
            var context = await Browser.CreateBrowserContextAsync();
            var page = await context.NewPageAsync();
            // With no list passed in, errors go to a private list nobody reads.
            errors ??= new List<string>();
            page.Console += (s, e) => { if (e.Message.Type == ConsoleType.Error) errors.Add(e.Message.Text); };
            page.PageError += (s, e) => errors.Add(e.Message);
            // This runs on every new document before the page's scripts, so it also holds across
            // reloads.
            if (!betaForm) await page.EvaluateExpressionOnNewDocumentAsync("localStorage.setItem('PnxNoBetaForm', 'true')");
            // Networkidle0 returns once the page has had no network connections for 500 ms.
            await page.GoToAsync(Url + path, WaitUntilNavigation.Networkidle0);
            return page;
        }

        /// <summary>Sets who is logged into the Facebook stand-in (none: ""); user 1001 is always known.</summary>
        public void LogIntoFacebook(string id)
        {
            // Needs facebook.json to exist in DataDir with a users object. Every call rewrites
            // user 1001.
            string file = Path.Combine(DataDir, "facebook.json");
            var fb = JsonNode.Parse(File.ReadAllText(file));
            fb["loggedIn"] = id;
            fb["users"]["1001"] = new JsonObject { ["id"] = "1001", ["name"] = "Ada Lovelace", ["first_name"] = "Ada" };
            File.WriteAllText(file, fb.ToJsonString());
        }

        public List<JsonNode> Pings(string item)
        {
            string file = Path.Combine(DataDir, "pings.log");
            // The log is missing until the first ping, which reads as no pings. Otherwise each
            // line is one JSON ping, kept in file order.
            if (!File.Exists(file)) return new List<JsonNode>();
            return File.ReadAllLines(file).Select(l => JsonNode.Parse(l)).Where(p => (string)p["Item"] == item).ToList();
        }

        public List<JsonNode> Outbox()
        {
            string dir = Path.Combine(DataDir, "outbox");
            if (!Directory.Exists(dir)) return new List<JsonNode>();
            // Sorting by path means Last() in the tests picks the file whose name sorts last.
            return Directory.GetFiles(dir).OrderBy(f => f).Select(f => JsonNode.Parse(File.ReadAllText(f))).ToList();
        }

        public JsonNode Blob(string partition, string row)
        {
            // partition may hold a slash, as in "db/users", which makes a nested folder. A missing
            // blob gives null.
            string file = Path.Combine(DataDir, "blobs", partition, row + ".json");
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
        }

        /// <summary>Waits until the condition holds, failing after a few seconds.</summary>
        public static async Task Until(Func<bool> condition, string what)
        {
            // The condition is checked before each 100 ms pause, and the check after the 101st
            // pause throws, so a condition gets about 10 s.
            for (int i = 0; !condition(); i++)
            {
                if (i > 100) throw new TimeoutException("waiting for " + what);
                await Task.Delay(100);
            }
        }
    }

    /// <summary>
    /// Binds the "site" collection name used by both test classes to one shared Site fixture.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site> { }
}
