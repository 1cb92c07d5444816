/*
 * Turns the text of a textarea, or a given string, into a TextBlk that describes fonts, colors,
 * padding and the position of each line. FromTextareas or FromText reads styles into private
 * fields and adds a div styled like the source textarea. MakeBlock then lays each line out in that
 * div, measures it through TextLine.Line into a TextLn, and removes the div. The finished TextBlk
 * is left in Block for the caller. The static tables map a front font to a paired back font, to a
 * disk font name, and to whether emoticons get replaced.
 */
namespace LanneVan
{
    using jQueryApi;
    using Nsb;
    using Nsb.Classes;
    using System;
    using System.Collections.Generic;
    using System.Html;
    public class TextBlock : DomElement
    {
        /// <summary>
        /// Maps a front font to the font drawn behind it; a font missing here has no back font, so
        /// BackEl uses the front element and MakeBlock sets an empty backFont.
        /// </summary>
        public static readonly Dictionary<string, string> DualFonts = new Dictionary<string, string>() {
            {"LondrinaOutline", "LondrinaSolid"},
            {"LondrinaShadow", "LondrinaSolid"}, 
            {"LondrinaSketch", "LondrinaSolid"}, 
            {"BackoffShadow", "BackoffTimes"}
        };
        /// <summary>
        /// Only fonts listed here get ':)' and '&lt;3' replaced with symbols by TextLine.EmotoIze;
        /// text in any other font is left unchanged.
        /// </summary>
        public static readonly Dictionary<string, bool> EmotoFonts = new Dictionary<string, bool>() {
            {"'times new roman'", true} 
        };

        /// <summary>
        /// Font names renamed by DiskFontName; unlisted fonts pass through unchanged.
        /// </summary>
        public static readonly Dictionary<string, string> DiskFontNames = new Dictionary<string, string>() {
            {"'times new roman'", "times"}
        };
        #region MEMBERS

        /// <summary>
        /// Result of MakeBlock; each FromTextareas or FromText call replaces it with a new
        /// instance.
        /// </summary>
        public TextBlk Block;

        /// <summary>
        /// TextLine objects made by MakeBlock, one for each non-blank line.
        /// </summary>
        private readonly List<TextLine> _lines = new List<TextLine>();

        /// <summary>
        /// Source lines, with carriage returns already removed, that MakeBlock consumes.
        /// </summary>
        private string[] _allLines;
        private string _backColor = "rgb(255,255,255)";
        private string _backFont = "";
        private jQueryObject _backEl;
        /// <summary>
        /// Font size in CSS pixels; MakeBlock converts it to points.
        /// </summary>
        private double _fontSize = 20;
        private int _frameWidth;
        private string _frameColor = "rgba(0,0,0,0)";
        private string _frontColor = "rgb(0,0,0)";
        private string _frontFont = "LondrinaShadow";
        private int _height = 26;
        private jQueryObject _div;
        private jQueryObject _frontEl;
        private double _lineHeight = 1;
        private int _marginLeft = 50;
        private int _marginTop;
        private int _paddingLeft;
        private int _paddingRight;
        private int _paddingTop;
        private string _transColor = "rgba(0,0,0,0)";
        private int _width = 300;
        #endregion
        /// <summary>
        /// Element whose background color becomes the transparent color: the back textarea when the
        /// front font has a DualFonts pair, otherwise the front one.
        /// </summary>
        private jQueryObject BackEl { get {
            return TextBlock.DualFonts[this._frontFont] != null ? this._backEl : this._frontEl;
        } }

        /// <summary>
        /// Reads geometry, font and colors from the front textarea el, the back color from backEl
        /// and the frame from imgEl's top border, then builds Block.
        /// </summary>
        public TextBlock FromTextareas(jQueryObject el, jQueryObject backEl, jQueryObject imgEl)
        {
            this._frontEl = el;
            this._backEl = backEl;

            jQueryObject divEl = el.Closest("div");

            this._marginTop = divEl.GetCSS("margin-top").ParseInt();
            this._marginLeft = divEl.GetCSS("margin-left").ParseInt();
            this._width = el.GetWidth();
            this._height = el.GetHeight();
            // Removes any measuring div left by an earlier call before a new one is added.
            jQuery.Select(".TextBlock").Remove();
            this._frontFont = el.GetCSS("font-family");
            this._fontSize = el.GetCSS("font-size").ParseInt();
            // A missing border width is read as zero.
            this._frameWidth = (imgEl.GetCSS("border-top-width") ?? "0").ParseInt();

            // The measuring div copies the textarea's inline style and sits in the same offset
            // parent, so lines laid out in it land where they would in the textarea.
            this._div = jQuery.FromHtml("<div class='TextBlock'/>")
                .AppendTo(el.OffsetParent())
                .Attribute("style", el.GetAttribute("style"))
                .CSS(new Dictionary("width", this._width, "height", this._height,
                "padding-top", this._paddingTop, "padding-left", this._paddingLeft,
                "padding-right", this._paddingRight));

            this._lineHeight = el.GetCSS("line-height").ParseDouble();
            this._paddingTop = el.GetCSS("padding-top").ParseInt();
            this._paddingLeft = el.GetCSS("padding-left").ParseInt();
            this._paddingRight = el.GetCSS("padding-right").ParseInt();
            this._frontColor = el.GetCSS("color");
            this._backColor = backEl.GetCSS("color");
            this._transColor = this.BackEl.GetCSS("background-color");
            this._frameColor = imgEl.GetCSS("border-top-color");

            Inform.Debug("frameColor {0}, frameWidth {1}", this._frameColor, this._frameWidth);

            // Dropping carriage returns makes CRLF and LF text split alike, e.g. 'Hi\r\nYou' gives
            // 'Hi' and 'You'.
            this._allLines = el.GetValue().Replace("\r", "").Split("\n");
            this.MakeBlock();

            return this;
        }

        /// <summary>
        /// Must run while _div is in the document: each line is measured right after it is
        /// appended, and the div is removed only after the loop.
        /// </summary>
        private void MakeBlock()
        {
            this.Block = new TextBlk();
            this.Block.top = this._marginTop;
            this.Block.left = this._marginLeft;
            this.Block.width = this._width;
            this.Block.height = this._height;
            this.Block.cssFont = this._frontFont;

            this.Block.frontFont = TextBlock.DiskFontName(this._frontFont);

            // Only fonts with a DualFonts pair get a back font, mapped through DiskFontName; the
            // others get an empty string.
            this.Block.backFont = TextBlock.DualFonts[this._frontFont] != null
                ? TextBlock.DiskFontName(TextBlock.DualFonts[this._frontFont])
                : "";

            // Pixels times 0.75 gives points to one decimal: 20px gives round(150) = 150, then 15.
            this.Block.fontSize = Math.Round(this._fontSize * 7.5).ParseInt() / 10;                                // Converted to CSS points
            this.Block.fontPixels = (int)this._fontSize;
            this.Block.lineHeight = this._lineHeight;
            this.Block.paddingTop = this._paddingTop;
            this.Block.paddingLeft = this._paddingLeft;
            this.Block.paddingRight = this._paddingRight;
            this.Block.frontColor = TextBlock.PhpColor(this._frontColor);
            this.Block.backColor = TextBlock.PhpColor(this._backColor);
            this.Block.transColor = new NColor().Parse(this._transColor).ToPhpa();
            this.Block.frameColor = new NColor().Parse(this._frameColor).ToPhpa();
            this.Block.frameWidth = this._frameWidth;
            this.Block.rotation = 0;
            // The baseline is the point size rounded, e.g. 15 for a 20px font.
            this.Block.baseline = Math.Round(this.Block.fontSize).ParseInt();

            // Loop lines and make line blocks
            foreach (string line in this._allLines)
            {
                // Trailing spaces are dropped, so a line of only spaces counts as blank.
                var phpLn = line.TrimEnd();

                // A blank line gets no TextLine or TextLn but still gets the break below, so it
                // pushes later lines down.
                if (!String.IsNullOrEmpty(phpLn))
                {
                    var textLine = new TextLine(phpLn);

                    // Appending comes before Line(), which reads the element's position and size
                    // from the live layout.
                    textLine.Element.AppendTo(this._div);
                    this._lines.Add(textLine);

                    this.Block.lines.Add(textLine.Line(this.Block));
                }
                // Explicit line break
                jQuery.FromHtml("<br>").AppendTo(this._div);
            }

            // The div only serves for measuring and is taken out once all lines are recorded.
            this._div.Remove();
        }

        /// <summary>
        /// Only sets the font field; it affects Block only when called before FromText or
        /// FromTextareas, and FromTextareas overwrites it from the textarea.
        /// </summary>
        public TextBlock SetFont(string font)
        {
            this._frontFont = font;
            return this;
        }

        /// <summary>
        /// Lays out text as a single line styled after TileMaker's first text area, using the
        /// current field values, which are the defaults unless set.
        /// </summary>
        public TextBlock FromText(string text)
        {
            jQueryObject el = TileMaker.Instance.TextArea1;

            this._div = jQuery.FromHtml("<div class='TextBlock'/>")
                .AppendTo(el.OffsetParent())
                .Attribute("style", el.GetAttribute("style"))
                .CSS(new Dictionary("width", this._width, "height", this._height,
                "padding-top", this._paddingTop, "padding-left", this._paddingLeft,
                "padding-right", this._paddingRight));

            this._allLines = new string[] { text };
            this.MakeBlock();

            return this;
        }

        /// <summary>
        /// Returns the mapped name or, for an unlisted font, the name itself.
        /// </summary>
        public static string DiskFontName(string font)
        {
            return TextBlock.DiskFontNames[font] ?? font;
        }

        /// <summary>
        /// Converts a CSS color string into the form TextBlk stores, through NColor.
        /// </summary>
        public static string PhpColor(string color)
        {
            return new NColor().Parse(color).ToPhp();
        }
    }

    /// <summary>
    /// Serializable description of one text block: colors are strings converted by NColor, sizes
    /// are pixels except fontSize, which is in points.
    /// </summary>
    public sealed class TextBlk
    {
        public string backColor;

        public string backFont;

        public int baseline;
        public string cssFont;
        public int fontPixels;
        public double fontSize;
        public string frameColor;
        public int frameRadius;
        public int frameWidth;

        public string frontColor;

        public string frontFont;

        public int height;

        public List<TextLn> lines = new List<TextLn>();

        public int left;

        public double lineHeight;

        public int paddingLeft;
        public int paddingRight;
        public int paddingTop;
        public double rotation;

        public int top;

        public string transColor;

        public int width;
    }

    /// <summary>
    /// Wraps one line of text in a div, then measures it into a TextLn.
    /// </summary>
    public class TextLine : DomElement
    {
        private readonly string _text;

        public TextLine(string text)
        {
            this._text = text;
            // The text is set as HTML, so markup in it is rendered rather than shown.
            this.Element = jQuery.FromHtml("<div class='TextLine'/>").Html(text);
        }

        /// <summary>
        /// Position() is relative to the offset parent; for a line that is not absolute the block's
        /// top and left are added, e.g. pos.Top 12.4 with blk.top 30 gives 42.
        /// </summary>
        public TextLn Line(TextBlk blk)
        {
            var tLn = new TextLn();

            jQueryPosition pos = this.Element.Position();

            if (Element.GetCSS("position") == "absolute")
            {
                tLn.top = Math.Round(pos.Top).ParseInt();
                tLn.left = Math.Round(pos.Left).ParseInt();
            }
            else
            {
                tLn.top = Math.Round(pos.Top + blk.top).ParseInt();
                tLn.left = Math.Round(pos.Left + blk.left).ParseInt();
            }

            tLn.width = this.Element.GetWidth();
            tLn.height = this.Element.GetHeight();
            // Content comes from the raw text, with emoticon swaps only for fonts in EmotoFonts.
            tLn.content = EmotoIze(blk.cssFont, this._text);
            return tLn;
        }

        /// <summary>
        /// For a listed font 'Hi :)' becomes 'Hi ☺'; other fonts return txt as is.
        /// </summary>
        public static string EmotoIze(string font, string txt)
        {
            return TextBlock.EmotoFonts[font]
                ? txt.Replace(":)", "☺").Replace("<3", "♥")
                : txt;
        }
    }

    /// <summary>
    /// One measured line: its text plus a rounded pixel box.
    /// </summary>
    public sealed class TextLn
    {
        public string content;
        public int height;
        public int left;
        public int top;
        public int width;
    }
}
