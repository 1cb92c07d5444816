// Stand-in for the lannevan plugin's PHP back end: the *.php calls under /wp-content/plugins/lannevan/app/
// (blob store, directory listing, image copy, mail, pings, admin log-in and purchase status, tile renderer).
// What they are sent is kept in DataDir: blobs/<partition>/<row>.json, templates/ (the plugin's images/templates),
// tiles/, outbox/, pings.log.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LanneVanServer;

/// <summary>A call's parameters: form fields, query string, then the fields of a JSON "Data" parameter.</summary>
public sealed class Req(HttpContext ctx, Dictionary<string, string> fields)
{
    public HttpContext Ctx => ctx;
    public string? this[string name] => fields.TryGetValue(name, out var v) ? v
        : fields.TryGetValue("Data", out var d) && d.StartsWith('{') && TryObj(d)?[name] is { } n
            ? (n is JsonValue jv && jv.TryGetValue(out string? s) ? s : n.ToJsonString()) : null;
    public IEnumerable<KeyValuePair<string, string>> All => fields;
    static JsonObject? TryObj(string s) { try { return JsonNode.Parse(s) as JsonObject; } catch (JsonException) { return null; } }
}

public static class Endpoints
{
    const string App = Site.Plugin + "app/";
    static int _seq;
    static readonly JsonSerializerOptions Readable =
        new() { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static IResult Ok(object? extra = null) => Results.Json(extra ?? new { result = true });
    static IResult Fail(string msg) => Results.Json(new { result = false, msg });

    static void On(WebApplication app, string name, Func<Req, Task<IResult>> fn) =>
        app.MapMethods(App + name, new[] { "GET", "POST" }, async (HttpContext ctx) =>
        {
            var fields = new Dictionary<string, string>();
            if (ctx.Request.HasFormContentType)
                foreach (var (k, v) in await ctx.Request.ReadFormAsync()) fields[k] = v.ToString();
            foreach (var (k, v) in ctx.Request.Query) fields.TryAdd(k, v.ToString());
            try { return await fn(new Req(ctx, fields)); }
            catch (Exception e) { return Fail(e.Message); }   // as a PHP script would answer an error
        });

    static void On(WebApplication app, string name, Func<Req, IResult> fn) => On(app, name, r => Task.FromResult(fn(r)));

    /// <summary>A partition key, relative to the app folder: "../images/templates[/..]" is the plugin's templates
    /// folder (kept in DataDir/templates); a key inside the app folder ("db/users") is DataDir/blobs/&lt;key&gt;.</summary>
    static string? Area(string? key, out string areaRoot)
    {
        areaRoot = Site.Blobs;
        if (string.IsNullOrWhiteSpace(key)) return null;
        var v = Path.GetFullPath(Path.Combine("/app", key.Replace('\\', '/')));
        if (v == "/images/templates" || v.StartsWith("/images/templates/"))
        { areaRoot = Site.Templates; return Path.Combine(Site.Templates, v[17..].TrimStart('/')); }
        return v.StartsWith("/app/") ? Path.Combine(Site.Blobs, v[5..]) : null;
    }

    /// <summary>The file &lt;partition&gt;/&lt;row&gt; (JSON blobs get ".json"), or null when it leaves its area.</summary>
    static string? Item(string? partition, string? row, bool json)
    {
        if (string.IsNullOrEmpty(row) || Area(partition, out var areaRoot) is not { } dir) return null;
        return Site.Within(dir, row + (json && areaRoot == Site.Blobs ? ".json" : ""));
    }

    static void Write(string file, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllBytes(file, bytes);
    }

    static bool Password(string? given, out string msg)
    {
        msg = Site.AdminPassword == null ? "the server has no AdminPassword setting: admin calls are refused"
            : given != null && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(given),
                Encoding.UTF8.GetBytes(Site.AdminPassword)) ? "" : "wrong password";
        return msg == "";
    }

    public static void Map(WebApplication app)
    {
        On(app, "GetBlob.php", q => Item(q["partitionKey"], q["rowKey"], true) is not { } f ? Fail("bad partitionKey or rowKey")
            : Results.Text(File.Exists(f) ? File.ReadAllText(f) : "null", "application/json"));

        On(app, "PutBlob.php", q =>
        {
            if (Item(q["partitionKey"], q["rowKey"], true) is not { } f) return Fail("bad partitionKey or rowKey");
            var content = q["content"] ?? "null";
            JsonDocument.Parse(content).Dispose();
            Write(f, Encoding.UTF8.GetBytes(content));
            return Ok();
        });

        On(app, "StoreBlobString.php", q =>
        {
            if (Item(q["partitionKey"], q["rowKey"], false) is not { } f) return Fail("bad partitionKey or rowKey");
            Write(f, Convert.FromBase64String(q["content64"] ?? ""));
            return Ok();
        });

        On(app, "GetDir.php", q =>
        {
            if (Area(q["dir"], out _) is not { } dir) return Fail("bad dir");
            var d = new DirectoryInfo(dir);
            var dirs = d.Exists ? d.GetDirectories().Select(x => x.Name).Order(StringComparer.Ordinal).ToArray() : [];
            var files = d.Exists ? d.GetFiles().Where(x => Regex.IsMatch(x.Name, @"\.(jpe?g|png|gif|webp|svg)$",
                RegexOptions.IgnoreCase)).OrderBy(x => x.Name, StringComparer.Ordinal).ToArray() : [];
            return Results.Json(new
            {
                dirs, files = files.Select(x => x.Name), dirpath = q["dir"], sizes = files.Select(x => x.Length),
                imgsizes = q["imgsizes"] == "true" ? files.Select(x => ImageSize(x.FullName)).ToArray() : null,
            });
        });

        On(app, "DeleteItem.php", q =>
        {
            if (Item(q["dir"], q["name"], false) is not { } f) return Fail("bad dir or name");
            if (!File.Exists(f)) return Fail("no such item: " + q["name"]);
            File.Delete(f);
            return Ok();
        });

        On(app, "DataUrl.php", async q =>
        {
            var (url, err) = await DataUrl(q.Ctx, q["src"] ?? "");
            return url != null ? Ok(new { result = true, dataUrl = url }) : Fail(err ?? "failed");
        });

        On(app, "sendmail.php", q =>
        {
            // No mail leaves the server: each call only writes a JSON file to the outbox folder.
            // The UTC time to the millisecond plus an atomic counter keeps names distinct when two
            // calls land in the same millisecond.
            var name = $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Interlocked.Increment(ref _seq)}.json";
            var mail = new { to = q["to"], from = q["from"], subject = q["subject"], content = q["content"], time = DateTime.UtcNow };
            Write(Path.Combine(Site.DataDir, "outbox", name), JsonSerializer.SerializeToUtf8Bytes(mail, Readable));
            return Ok();
        });

        On(app, "Ping.php", q =>
        {
            var line = new JsonObject { ["time"] = DateTime.UtcNow };
            foreach (var (k, v) in q.All) if (k != "callback" && k != "_") line[k] = v;
            lock (Site.Gate) File.AppendAllText(Path.Combine(Site.DataDir, "pings.log"), line.ToJsonString() + "\n");
            var cb = q.Ctx.Request.Query["callback"].ToString();
            return Regex.IsMatch(cb, @"^[\w$.]+$") ? Results.Text(cb + "({\"result\":true});", "application/javascript")
                : Ok();
        });

        On(app, "AuthAdmin.php", q => Password(q["password"], out var msg) ? Ok(new { result = true, msg = "welcome" }) : Fail(msg));

        On(app, "UpdateStatus.php", q =>
        {
            var d = JsonNode.Parse(q["Data"] ?? "") as JsonObject ?? throw new JsonException("Data is not a JSON object");
            if (!Password(d["password"]?.ToString(), out var msg)) return Fail(msg);
            var id = d["id"]?.ToString();
            var item = d["item"]?.ToString();
            if (string.IsNullOrEmpty(item) || id == null || id.Contains('/') || Item("db/purchases", id, true) is not { } f)
                return Fail("bad id or item");
            lock (Site.Gate)
            {
                var rec = File.Exists(f) ? JsonNode.Parse(File.ReadAllText(f)) as JsonObject ?? new() : new JsonObject();
                if (rec["purchases"] is not JsonObject purchases) rec["purchases"] = purchases = new JsonObject();
                purchases[item] = new JsonObject
                {
                    ["count"] = d["count"]?.DeepClone(), ["date"] = d["date"]?.DeepClone(),
                    ["status"] = d["status"]?.DeepClone(), ["txnId"] = d["txnId"]?.DeepClone(),
                };
                Write(f, Encoding.UTF8.GetBytes(rec.ToJsonString()));
            }
            return Ok(new { result = true, msg = "updated" });
        });

        On(app, "MakeTile.php", async q =>
        {
            var tile = JsonNode.Parse(q["Data"] ?? "") as JsonObject ?? throw new JsonException("Data is not a JSON object");
            var svg = await TileRenderer.Svg(tile, src => DataUrl(q.Ctx, src));
            var id = $"{DateTime.UtcNow:yyyyMMddHHmmss}-{Guid.NewGuid():N}"[..23];
            Write(Path.Combine(Site.Tiles, id + ".svg"), Encoding.UTF8.GetBytes(svg));
            return Ok(new { result = true, url = Site.Plugin + "tiles/" + id + ".svg" });
        });
    }

    /// <summary>An image as a data URL: this site's files are read directly, other http(s) URLs fetched.</summary>
    public static async Task<(string? url, string? err)> DataUrl(HttpContext ctx, string src)
    {
        if (src.StartsWith("data:")) return (src, null);
        var here = new Uri($"{ctx.Request.Scheme}://{ctx.Request.Host}/");
        if (!Uri.TryCreate(here, src, out var uri) || uri.Scheme is not ("http" or "https")) return (null, "bad src: " + src);
        byte[] bytes;
        string? type;
        var local = uri.Port == here.Port && (uri.Host == here.Host || uri.IsLoopback);
        if (local)
        {
            if (Site.LocalFile(uri.AbsolutePath) is not { } f) return (null, "not found: " + uri.AbsolutePath);
            (bytes, type) = (await File.ReadAllBytesAsync(f), Site.ContentType(f));
        }
        else
        {
            try
            {
                using var http = ctx.RequestServices.GetRequiredService<IHttpClientFactory>().CreateClient();
                http.Timeout = TimeSpan.FromSeconds(20);
                using var res = await http.GetAsync(uri);
                if (!res.IsSuccessStatusCode) return (null, $"{(int)res.StatusCode} {res.ReasonPhrase} from {uri}");
                (bytes, type) = (await res.Content.ReadAsByteArrayAsync(), res.Content.Headers.ContentType?.MediaType);
                if (type == null || !type.StartsWith("image/")) type = Site.ContentType(uri.AbsolutePath);
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException) { return (null, e.Message); }
        }
        return type.StartsWith("image/") ? ($"data:{type};base64,{Convert.ToBase64String(bytes)}", null)
            : (null, "not an image: " + src);
    }

    /// <summary>"WxH" from a PNG, GIF or JPEG header; "0x0" when unknown.</summary>
    static string ImageSize(string file)
    {
        try
        {
            var b = File.ReadAllBytes(file);
            int Be(int i) => b[i] << 8 | b[i + 1];
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P') return $"{Be(16) << 16 | Be(18)}x{Be(20) << 16 | Be(22)}";
            if (b.Length > 10 && b[0] == 'G' && b[1] == 'I') return $"{b[6] | b[7] << 8}x{b[8] | b[9] << 8}";
            for (var i = 2; b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length;)
            {
                if (b[i] != 0xFF) { i++; continue; }
                var m = b[i + 1];
                if (m == 0xFF || m == 0x01 || m is >= 0xD0 and <= 0xD8) { i += m == 0xFF ? 1 : 2; continue; }
                if (m is >= 0xC0 and <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) return $"{Be(i + 7)}x{Be(i + 5)}";
                i += 2 + Be(i + 2);
            }
        }
        catch (IOException) { }
        return "0x0";
    }
}
