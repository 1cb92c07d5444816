// Stand-in for the plugin's server-side tile renderer (MakeTile.php; the real one drew the tile into a JPEG with
// the plugin's fonts). This plain renderer writes an SVG: the background image (inlined as a data URL, since an SVG
// shown by <img> loads nothing external), each text line at its position in its block's colour, font and size, and
// the tile's frame. Input: the JSON of a LanneVan.Tile (src/TileBlock.cs, src/TextBlock.cs).
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LanneVanServer;

public static class TileRenderer
{
    static double Num(JsonNode? n, double dflt = 0) =>
        n is JsonValue v && (v.TryGetValue(out double d) || v.TryGetValue(out string? s)
            && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) && double.IsFinite(d) ? d : dflt;

    static string F(double d) => d.ToString("0.##", CultureInfo.InvariantCulture);

    static string X(string? s) => WebUtility.HtmlEncode(s ?? "");

    /// <summary>A CSS colour from "#rgb[a]", a name, "rgb[a](...)" or bare "r,g,b[,a]"; otherwise dflt.</summary>
    static string Color(JsonNode? n, string dflt)
    {
        var s = (n is JsonValue v && v.TryGetValue(out string? t) ? t : "").Trim();
        if (Regex.IsMatch(s, @"^\d+\s*,\s*\d+\s*,\s*\d+(\s*,\s*[\d.]+)?$")) s = (s.Count(c => c == ',') == 3 ? "rgba(" : "rgb(") + s + ")";
        return Regex.IsMatch(s, @"^(#[0-9a-fA-F]{3,8}|[a-zA-Z]+|rgba?\([\d\s.,%]+\))$") ? s : dflt;
    }

    static string Font(JsonNode? n) => Regex.Replace(n?.ToString() ?? "", @"\.ttf$", "", RegexOptions.IgnoreCase).Trim();

    public static async Task<string> Svg(JsonObject tile, Func<string, Task<(string? url, string? err)>> dataUrl)
    {
        var w = (int)Math.Clamp(Num(tile["width"], 500), 1, 8192);
        var h = (int)Math.Clamp(Num(tile["height"], 500), 1, 8192);
        var sb = new StringBuilder($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{w}\" height=\"{h}\" viewBox=\"0 0 {w} {h}\">\n");
        sb.Append($"<rect width=\"{w}\" height=\"{h}\" fill=\"#FFF\"/>\n");

        if (tile["source"]?.ToString() is { Length: > 0 } src)
        {
            var (url, _) = await dataUrl(src);
            sb.Append($"<image href=\"{X(url ?? src)}\" x=\"0\" y=\"0\" width=\"{w}\" height=\"{h}\" preserveAspectRatio=\"none\"/>\n");
        }

        foreach (var block in (tile["blocks"] as JsonArray ?? []).OfType<JsonObject>())
        {
            var size = Num(block["fontSize"], 15);
            var baseline = Num(block["baseline"], Math.Round(size));
            var layers = new List<(string font, string color)>();
            if (Font(block["backFont"]) is { Length: > 0 } back) layers.Add((back, Color(block["backColor"], "#FFF")));
            layers.Add((Font(block["frontFont"]), Color(block["frontColor"], "#000")));
            foreach (var (font, color) in layers)
                foreach (var line in (block["lines"] as JsonArray ?? []).OfType<JsonObject>())
                    sb.Append($"<text x=\"{F(Num(line["left"]))}\" y=\"{F(Num(line["top"]) + baseline)}\" "
                        + $"font-family=\"{X(font)}\" font-size=\"{F(size)}pt\" fill=\"{X(color)}\" xml:space=\"preserve\">"
                        + $"{X(line["content"]?.ToString())}</text>\n");
        }

        var fw = Num(tile["frameWidth"]);
        if (fw > 0)
            sb.Append($"<rect x=\"{F(fw / 2)}\" y=\"{F(fw / 2)}\" width=\"{F(w - fw)}\" height=\"{F(h - fw)}\" fill=\"none\" "
                + $"stroke=\"{X(Color(tile["frameColor"], "#000"))}\" stroke-width=\"{F(fw)}\"/>\n");
        return sb.Append("</svg>\n").ToString();
    }
}
