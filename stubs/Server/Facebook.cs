// Stand-in for Facebook: the JavaScript SDK (/fbsdk.js defines window.FB) and the Graph API (/graph/<id>,
// /graph/<id>/picture). The logged-in user and the known users are this stand-in's data, DataDir/facebook.json
// {"loggedIn": "<id or empty>", "users": {"<id>": {id, name, first_name, last_name, link, gender, locale}}},
// read on every request so a test may rewrite it.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LanneVanServer;

public static class Facebook
{
    static string DataFile => Path.Combine(Site.DataDir, "facebook.json");

    public static void CreateSample()
    {
        if (File.Exists(DataFile)) return;
        var users = new JsonObject();
        foreach (var (id, first, last, gender) in new[] { ("100000000000001", "Sam", "Sample", "male"),
                                                           ("100000000000002", "Pat", "Example", "female") })
            users[id] = new JsonObject
            {
                ["id"] = id, ["name"] = first + " " + last, ["first_name"] = first, ["last_name"] = last,
                ["link"] = "http://www.facebook.com/" + id, ["gender"] = gender, ["locale"] = "en_US",
            };
        var data = new JsonObject { ["loggedIn"] = "", ["users"] = users };
        File.WriteAllText(DataFile, data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    static JsonObject Load()
    {
        try { return JsonNode.Parse(File.ReadAllText(DataFile)) as JsonObject ?? new JsonObject(); }
        catch (Exception) { return new JsonObject(); }
    }

    static string LoggedIn(JsonObject fb) => fb["loggedIn"]?.ToString() ?? "";

    public static void Map(WebApplication app)
    {
        app.MapGet("/fbsdk.js", () => Results.Text(Sdk.Replace("%ME%", JsonSerializer.Serialize(LoggedIn(Load()))),
            "application/javascript"));

        app.MapGet("/graph/{id}", (string id) =>
        {
            var fb = Load();
            return fb["users"]?[id] is JsonObject user
                ? Results.Text(user.ToJsonString(), "application/json")
                : Results.Json(new { error = new {
                    message = "(#803) Some of the aliases you requested do not exist: " + id,
                    type = "OAuthException", code = 803 } });
        });

        // The id is ignored and every user gets the same picture.png, unlike the Graph API, which
        // returns that user's own profile picture.
        app.MapGet("/graph/{id}/picture", () =>
            Results.File(Path.Combine(Site.SiteDir, "facebook/picture.png"), "image/png"));
    }

    /// <summary>
    /// This SDK defines only getUserID and api, and api always sends a GET with no method or
    /// parameters, unlike the real SDK, which also has FB.init and FB.login.
    /// </summary>
    const string Sdk = """
        // Stand-in for the Facebook JavaScript SDK (connect.facebook.net/en_US/all.js), served by stubs/Server.
        (function () {
          var me = %ME%;
          var graph = (window.NsbSettings && window.NsbSettings.GraphUrl) || "/graph/";
          window.FB = {
            getUserID: function () { return me; },
            // FB.api(path, callback): GET graph + path, callback(json)
            api: function (path, cb) {
              var x = new XMLHttpRequest();
              var done = function (r) { cb(r); };
              x.open("GET", graph + String(path).replace(/^\/+/, ""));
              x.onload = function () {
                try { done(JSON.parse(x.responseText)); }
                catch (e) { done({ error: { message: "Graph stand-in: bad reply (" + x.status + ")" } }); }
              };
              x.onerror = function () { done({ error: { message: "Graph stand-in: network error" } }); };
              x.send();
            }
          };
        })();
        """;
}
