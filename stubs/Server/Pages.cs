// Stand-in for the WordPress pages that host the plugin: the tile maker page (/), the admin page (/admin) and the
// purchase page (/purchase, opened in a pop-up by PayPal.BuyWindow). Each holds only the markup the script looks up,
// the settings WordPress would print with wp_localize_script, the scripts, and one line calling the entry point.
// The purchase page stands in for the billing service too: it never reports a payment by itself.

namespace LanneVanServer;

public static class Pages
{
    const string Settings = """
        window.NsbSettings = { FrontUrl: "/", AppUrl: "/wp-content/plugins/lannevan/app/", SiteUrl: "/",
            PnxDollopsUrl: "/wp-content/plugins/pnxdollops/", PnxGamesUrl: "/wp-content/plugins/pnxgames/",
            GraphUrl: "/graph/" };
        """;

    /// <summary>Library scripts in load order (jQuery, then jQuery UI's position, which jQueryUi.Jewl calls).</summary>
    static readonly string[] Libs = { "jquery/jquery.js", "jquery-ui/version.js", "jquery-ui/position.js" };

    static IResult Page(string title, string body, string call)
    {
        var libs = string.Concat(Libs.Select(l => $"\n<script src=\"{Site.Plugin}lib/{l}\"></script>"));
        return Results.Content($"""
            <!DOCTYPE html>
            <html><head><meta charset="utf-8"><title>{title}</title>
            <script>{Settings}</script>{libs}
            <script src="/fbsdk.js"></script>
            </head><body>
            {body}
            <script src="{Site.Plugin}lannevan.js"></script>
            <script>{call}</script>
            </body></html>
            """, "text/html; charset=utf-8");
    }

    static IResult TileMaker() => Page("Tile Maker", """
        <div id="page"><div id="content">
        <table id="TileMakerTable"><tr>
        <td id="TileMakerMain"></td><td id="TileMakerProps"></td><td id="TileMakerShow"></td>
        <td id="TileMakerShare"><div id="ShareTile" data-opts='{"content": "<p>Your tile is ready. Share it with your friends!</p><a id=\"ShareBtn\" href=\"#\">share</a>"}'></div></td>
        </tr></table>
        </div></div>
        """, "LanneVan.TileMaker.BuildPage();");

    const string AdminCss = "#LoginArea, #Protected > div, #Protected > p { margin: 8px 0; } "
        + "#Dump { background: #F6F6F6; border: 1px solid #CCC; padding: 6px; min-height: 2em; } "
        + "#Templates img { width: 80px; margin: 4px; } "
        + "#DropHere, #Trashcan { display: inline-block; width: 220px; height: 110px; margin: 8px 8px 0 0; "
        + "padding: 8px; border: 2px dashed #888; background-color: #DDD; vertical-align: top; }";

    static IResult Admin() => Page("Tile Admin", """
        <h1>Tile Admin</h1>
        <form id="LoginArea" onsubmit="return false">Password <input id="password" type="password" autocomplete="current-password"> <button id="Login">Log in</button></form>
        <div id="Protected" style="display:none">
        <p>Facebook id <input id="FacebookId"> <button id="LookUpUserBtn">Look up user</button></p>
        <div id="ShowUser"></div>
        <div id="ChangeUser" style="display:none">
        <select id="TileStatusSec">
        <option value="none">choose a status</option>
        <option value="CustomTile">CustomTile (bought now)</option>
        <option value="ResetCustomTile">ResetCustomTile</option>
        <option value="ResetTileSubscription">ResetTileSubscription</option>
        <option value="Lifetime">Lifetime subscription</option>
        <option value="86400">subscription ends in 1 day</option>
        <option value="2592000">subscription ends in 30 days</option>
        <option value="31557600">subscription ends in 1 year</option>
        </select> <button id="ChangeStatusBtn">Change status</button>
        </div>
        <pre id="Dump"></pre>
        <h2>Templates</h2>
        <div id="Templates"></div>
        <div id="DropHere">Drop an image here to add it as a template</div>
        <div id="Trashcan">Drop a template here to delete it</div>
        </div>
        """, $"LanneVan.Admin.BuildPage({{style: \"{AdminCss}\"}});");

    static IResult Purchase() => Page("Purchase", """
        <h1>Purchase</h1>
        <div class="PayPalButton">Loading the PayPal button...</div>
        """, "LanneVan.PayPal.Products = {\"CustomTile\": \"STANDINCUSTOMTILE\", \"TileSubscription\": "
        + "\"STANDINSUBSCRIPTION\"}; LanneVan.PayPal.Button({type: \"CustomTile\", keyClass: \"PayPalButton\"});");

    public static void Map(WebApplication app)
    {
        app.MapGet("/", TileMaker);
        app.MapGet("/admin", Admin);       // also matches /admin/
        app.MapGet("/purchase", Purchase);
    }
}
