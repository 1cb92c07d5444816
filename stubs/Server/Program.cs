// Stand-in for the WordPress site that hosts the "lannevan" plugin: start-up, settings, and the files a WordPress
// install would serve (the plugin folder with the compiled script, jQuery/jQuery UI, images, fonts; sibling plugins'
// images). Settings (appsettings.json, `--Name=value`, environment): Port (8080), DataDir ("data", relative to this
// folder), AdminPassword (none: admin calls are refused), NodeModules (repo node_modules), FontFile (a system .ttf).
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using LanneVanServer;

var projectDir = typeof(Site).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
    .FirstOrDefault(a => a.Key == "ProjectDir")?.Value;
var contentRootGiven = args.Any(a => a.Contains("contentRoot", StringComparison.OrdinalIgnoreCase));
var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = !contentRootGiven && Directory.Exists(projectDir) ? projectDir : null,
});
var cfg = builder.Configuration;
var root = builder.Environment.ContentRootPath;
builder.WebHost.UseUrls($"http://127.0.0.1:{cfg.GetValue("Port", 8080)}");
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 200_000_000);
builder.Services.Configure<FormOptions>(o => { o.ValueLengthLimit = int.MaxValue; o.MultipartBodyLengthLimit = 200_000_000; });
builder.Services.AddHttpClient();

Site.Init(root, cfg["DataDir"] ?? "data", cfg["AdminPassword"], cfg["NodeModules"], cfg["FontFile"]);

var app = builder.Build();
app.Use((ctx, next) => { ctx.Response.Headers.CacheControl = "no-store"; return next(ctx); });
Pages.Map(app);
Facebook.Map(app);
Endpoints.Map(app);
app.MapGet("/{**path}", (HttpContext ctx) => Site.LocalFile(ctx.Request.Path) is { } f
    ? Results.File(f, Site.ContentType(f)) : Results.NotFound());

await app.StartAsync();
var url = app.Urls.First().TrimEnd('/') + "/";
Console.WriteLine($"LanneVan stand-in server: {url}");
Console.WriteLine($"  tile maker page: {url}");
Console.WriteLine($"  admin page:      {url}admin");
Console.WriteLine($"  purchase page:   {url}purchase");
await app.WaitForShutdownAsync();

namespace LanneVanServer
{
    /// <summary>The site's folders and the URL-path-to-file mapping (also used by DataUrl.php and MakeTile.php).</summary>
    public static class Site
    {
        public const string Plugin = "/wp-content/plugins/lannevan/";
        public static string SiteDir = "", DataDir = "", Templates = "", Blobs = "", Tiles = "", NodeModules = "";
        public static string? AdminPassword, FontFile;
        public static readonly object Gate = new();

        public static void Init(string root, string dataDir, string? adminPassword, string? nodeModules, string? fontFile)
        {
            SiteDir = Path.Combine(root, "site");
            DataDir = Path.GetFullPath(Path.Combine(root, dataDir));
            Templates = Path.Combine(DataDir, "templates");
            Blobs = Path.Combine(DataDir, "blobs");
            Tiles = Path.Combine(DataDir, "tiles");
            NodeModules = Path.GetFullPath(nodeModules ?? Path.Combine(root, "../../node_modules"));
            AdminPassword = string.IsNullOrEmpty(adminPassword) ? null : adminPassword;
            FontFile = fontFile ?? new[] { "dejavu/DejaVuSans.ttf", "liberation/LiberationSans-Regular.ttf" }
                .Select(f => "/usr/share/fonts/truetype/" + f).FirstOrDefault(File.Exists)
                ?? (Directory.Exists("/usr/share/fonts") ? Directory.EnumerateFiles("/usr/share/fonts", "*.ttf",
                    SearchOption.AllDirectories).FirstOrDefault() : null);

            foreach (var d in new[] { DataDir, Blobs, Tiles, Path.Combine(DataDir, "outbox") }) Directory.CreateDirectory(d);
            if (!Directory.Exists(Templates))
            {
                var from = Path.Combine(SiteDir, "wp-content/plugins/lannevan/images/templates");
                Directory.CreateDirectory(Templates);
                foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(Templates, Path.GetFileName(f)));
            }
            Facebook.CreateSample();
        }

        /// <summary>The file a URL path of this site names, or null.</summary>
        public static string? LocalFile(string? urlPath)
        {
            var p = Regex.Replace(Uri.UnescapeDataString(urlPath ?? ""), "/{2,}", "/");
            string? Rest(string prefix) => p.StartsWith(prefix) ? p[prefix.Length..] : null;
            if (p == Plugin + "lannevan.js") return Existing(Path.Combine(AppContext.BaseDirectory, "lannevan.js"));
            if (Rest(Plugin + "images/templates/") is { } t) return Inside(Templates, t);
            if (Rest(Plugin + "tiles/") is { } s) return Inside(Tiles, s);
            if (Rest(Plugin + "lib/jquery/") is { } j) return Inside(Path.Combine(NodeModules, "jquery/dist"), j);
            if (Rest(Plugin + "lib/jquery-ui/") is { } u) return Inside(Path.Combine(NodeModules, "jquery-ui/ui"), u);
            // Any name of the form word.ttf gets the one configured FontFile, unlike a real
            // WordPress install, which serves the font file of that name.
            if (Rest(Plugin + "fonts/") is { } f) return Regex.IsMatch(f, @"^\w+\.ttf$") && FontFile != null ? Existing(FontFile) : null;
            if (Rest("/wp-content/") is { } w) return Inside(Path.Combine(SiteDir, "wp-content"), w);
            // Every Graph picture path gets the same local picture.png, unlike the Facebook Graph
            // API, which returns the picture of the object named in the path.
            if (Regex.IsMatch(p, "^/graph/[^/]+/picture$")) return Path.Combine(SiteDir, "facebook/picture.png");
            return null;
        }

        static string? Existing(string f) => File.Exists(f) ? f : null;

        /// <summary>dir/rel if it is an existing file inside dir (no way out with "..").</summary>
        public static string? Inside(string dir, string rel) => Within(dir, rel) is { } f ? Existing(f) : null;

        /// <summary>The full path of dir/rel, or null when that leaves dir.</summary>
        public static string? Within(string dir, string rel)
        {
            var d = Path.GetFullPath(dir).TrimEnd('/') + "/";
            var f = Path.GetFullPath(Path.Combine(d, rel));
            return f.StartsWith(d) && f.Length > d.Length ? f : null;
        }

        static readonly FileExtensionContentTypeProvider Types = new();
        public static string ContentType(string f) =>
            f.EndsWith(".ttf") ? "font/ttf" : Types.TryGetContentType(f, out var t) ? t : "application/octet-stream";
    }
}
