/*
 * Builds and wires the tile editor page: the constructor wraps the four page sections in spreader
 * divs, CreateEditArea assembles the editable tile (background image, two stacked text areas,
 * logo, next button, share panel), and FillUserProps fills the properties panel with font, size,
 * alignment, margin, frame and colour controls. The user types into TextArea1, and whenever the
 * current front font has an entry in TextBlock.DualFonts, TextArea2 mirrors its text and inline
 * style in the paired font and the fill colour. Every control handler routes through AddSelect,
 * AddRange or AddImgBtn, which call CopyDualStyles after the change so the mirror stays in step.
 * The colour fields hold the last chosen values so ChangeTransColor and CopyDualStyles can reapply
 * them. CreateEditArea must run before FillUserProps, which uses TextArea1, TextArea2, Background
 * and the image wrapper it creates.
 */
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using PnxDollops;
using PnxWidgets;

namespace LanneVan
{
    public class PageElements : ImgManager
	{
        /// <summary>
        /// Smallest tile edge in pixels; it sets the logo strip width and the Sizor minimum width
        /// and height on the edit area.
        /// </summary>
        public const int MinimumImageSize = 310;
        /// <summary>
        /// Main, Props, Show and Share hold the spreader divs made by Spread, not the #TileMaker*
        /// section elements themselves.
        /// </summary>
        public jQueryObject Main;
        public Button NextBtn;
        public jQueryObject Props;
        public jQueryObject Share;
        public jQueryObject SharePanel;
        public jQueryObject Show;
        public jQueryObject TileView;
        public jQueryObject TyleKyle1;
        /// <summary>
        /// EditArea contains the background, both text layers and the logo, and is the element the
        /// Sizor resizes.
        /// </summary>
        public jQueryObject EditArea;
        /// <summary>
        /// TextArea1 is the textarea the user types into; its value and font-family feed TileText
        /// and TileFont.
        /// </summary>
        public jQueryObject TextArea1;
        /// <summary>
        /// TextArea2 is the mirror layer, shown only when the front font has a paired font in
        /// TextBlock.DualFonts.
        /// </summary>
        protected jQueryObject TextArea2;
        /// <summary>
        /// Last chosen fill colour; CopyDualStyles reapplies it to TextArea2 after copying
        /// TextArea1's whole style attribute over it.
        /// </summary>
        private string _backColor;
        private string _borderColor;
        private string _frontColor;
        /// <summary>
        /// Last chosen transparency colour as an rgba string; the no-argument ChangeTransColor
        /// reapplies it to whichever text layer is in front.
        /// </summary>
        private string _transColor;
        private jQueryObject _txDiv1;
        private jQueryObject _txDiv2;

        /// <summary>
        /// Initial text of TextArea1; the mousedown handler compares against it exactly, so the
        /// clearing only happens while the text is still untouched.
        /// </summary>
        public static string Placeholder = "\n\n\n\nclick here and type";

        /// <summary>
        /// No-argument form of CopyDualFont so it can be called directly and passed as the Keyup
        /// handler.
        /// </summary>
        [AlternateSignature]
        private extern void CopyDualFont();
        /// <summary>
        /// No-argument form of ChangeTransColor; with no event it only reapplies _transColor.
        /// </summary>
        [AlternateSignature]
        private extern void ChangeTransColor();

        /// <summary>
        /// Key into TextBlock.DualFonts, updated by the font-family select; the same value is
        /// preselected in that select.
        /// </summary>
        private string _frontFont = "LondrinaShadow";
		public PageElements()
		{
            // Injects the swatch and transparency-button styles under the key ColorPickerTable;
            // ColorPickerTable's 112px width depends on the .ClrSwa sizes set here.
            Css.AddStyleOnce("ColorPickerTable", @"
/* Color Pickier */
.ClrSwa {
    position: relative;
    margin: 1px;
    padding: 0px;
    width: 10px;
    height: 10px;
    border: 2px solid black;
}

.ColorPickerTable td {
	-moz-box-shadow: none;
	-webkit-box-shadow: none;
	box-shadow: none;
	-webkit-border-radius: 0;
	-moz-border-radius: 0;
	border-radius: 0;

}

.ClrSwa:hover {
    border: 2px solid gold;
}

.Transparent {
    color: #666;
    background: transparent;
    float: right;
    border: 2px solid transparent;
}

.Transparent:hover {
    border: 2px solid gold;
}

.BorderZero {
    color: gold;
}
");
            // this is needed to bootstrap everything
            jQuery.Select("#page").CSS("display", "inline-block");
            // The sections must be wrapped before CreateEditArea and FillUserProps append into
            // Main, Props, Show and Share.
            Main = Spread("#TileMakerMain");
            Props = Spread("#TileMakerProps");
            Show = Spread("#TileMakerShow");
            Share = Spread("#TileMakerShare");
        }

        /// <summary>
        /// Moves every child of the selected element into a new PnxSpreader div, then appends that
        /// div back into the element, and returns the div; later content added through the returned
        /// object lands inside the wrapper alongside the moved children.
        /// </summary>
        static jQueryObject Spread(string selector)
        {
            jQueryObject selected = jQuery.Select(selector);
            return jQuery.FromHtml("<div class='PnxSpreader'/>")
                .Append(selected.Children()).AppendTo(selected);
        }
        /// <summary>
        /// Returns the raw textarea value, which is still the Placeholder text if the user never
        /// clicked into the tile.
        /// </summary>
        public string TileText
        {
            get { return TextArea1.GetValue(); }
        }
        /// <summary>
        /// Appends ".ttf" to TextArea1's computed font-family, e.g. "LondrinaShadow" gives
        /// "LondrinaShadow.ttf".
        /// </summary>
        public string TileFont
        {
            get { return TextArea1.GetCSS("font-family")+".ttf"; }
        }

        /// <summary>
        /// Builds the editable tile inside the inherited Element; the order of appends decides DOM
        /// order: background first, then the TextArea2 div, then the TextArea1 div, then the logo.
        /// </summary>
        protected void CreateEditArea()
        {
            Tests();
            EditArea = jQuery
                .FromHtml("<div class='EditArea'/>")
                .AppendTo(Element);

            // Background is an inherited member; FillUserProps later sets its border colour and
            // BkgndCssSelect sets its border width and style.
            Background = jQuery
                .FromHtml("<div class='TileBack'/>")
                .AppendTo(EditArea);

            // The default template image gets the inherited broken and load handlers before being
            // wrapped as the tile image.
            jQueryObject tileImgEl = jQuery
				.FromHtml("<img/>")
                .AppendTo(Background)
                .Attribute("src", Uri.Join(Dirt.PluginUrl, "images/templates/bloom.jpg"))
				.Bind("error", OnImgBrokenEv)
				.Bind("load", OnImgLoadEv);
			// Stored on ImgManager's static TileImg; FillUserProps later attaches the thumbnail
			// image to this same object.
			ImgManager.TileImg = new TileImg(tileImgEl);

            // _txDiv2 is appended before _txDiv1, so the mirror layer comes first in EditArea;
            // both receive the same margins from the margin selects.
            _txDiv2 = jQuery.FromHtml("<div class='TxDiv'/>").AppendTo(EditArea);
            _txDiv1 = jQuery.FromHtml("<div class='TxDiv'/>").AppendTo(EditArea);

            TextArea2 = jQuery
                .FromHtml("<textarea class='EditText' wrap='off'/>")
                .AppendTo(_txDiv2);


            // TextArea1 starts with the placeholder and copies its text into the mirror on every
            // key release.
            TextArea1 = jQuery.FromHtml("<textarea class='EditText' wrap='off'/>")
                .AppendTo(_txDiv1)
                .Value(Placeholder)
                .Keyup(CopyDualFont)
                .Bind("mousedown.placeholder", e =>
                {
                    // Clears both layers only while the text is exactly the placeholder, then
                    // focuses TextArea1 and removes itself so later mousedowns keep the user's
                    // text.
                    if (TextArea1.GetValue() == Placeholder)
                    {
                        TextArea1.Value("");
                        TextArea2.Value("");
                        TextArea1.Click().Focus();
                        TextArea1.Unbind("mousedown.placeholder");
                    }
                });
            // Initial sync so TextArea2 starts shown or hidden according to the default front
            // font.
            CopyDualFont();

            // Logo strip pinned to the bottom-left corner, as wide as the minimum tile edge and
            // 30px high.
            jQuery.FromHtml("<img/>").AppendTo(EditArea)
                .Attribute("src", Uri.Join(Dirt.PluginUrl, "images/BurnLogo.png"))
                .CSS(new Dictionary(
                    "position", "absolute",
                    "width", MinimumImageSize,
                    "height", 30,
                    "left", 0,
                    "bottom", 0
                ));

            // Prepended so the image sits first in the properties panel, before the controls
            // FillUserProps appends.
            TyleKyle1 = jQuery.FromHtml("<img id='TyleKyle1'>")
                .Attribute("src", Uri.Join(Dirt.PluginUrl, "images/TyleKyle1.png"))
                .PrependTo(Props);

            // The click option is given as the string "CreateTile" rather than a delegate; the
            // button is appended to Main and displayed at once.
            NextBtn = (Button)new Button().Create(opts =>
            {
                opts.id = "CreateTile";
                opts.width = 200;
                opts.height = 30;
                opts.content = "next";
                opts.click = "CreateTile";
                opts.center = true;
                opts.title = "next - we will make this tile into an image for you to share";
            })
                .ApnTo(Main)
                .Display();

            // The hint goes directly above the button's outer element.
            jQuery.FromHtml("<p style='margin:0 auto;width:270px;'>use spaces and blank lines to arrange text</p>")
                .InsertBefore(NextBtn.OuterElement);

            // Hidden container for the finished tile image, kept in the Show section.
            TileView = jQuery.FromHtml("<div id='TileView'/>")
                .AppendTo(Show)
                .Hide();
                
            jQuery.FromHtml("<img id='TileImg'>").AppendTo(TileView);

            // Deferred: reads the #ShareTile dollop's options, removes its original element,
            // rebuilds its content as a hidden #ShareTile div in Share, then lets
            // Dollop.ReScrobble process the new markup.
            Defer(delegate
            {
                WpOptions shareOpts = Dollop.GetOpts("#ShareTile");
                Dollop.GetDollop("#ShareTile").OuterElement.Remove();
                SharePanel = jQuery.FromHtml("<div id='ShareTile'/>")
                    .Html(shareOpts.content)
                    .AppendTo(Share)
                    .Hide();

                Dollop.ReScrobble(SharePanel);
            });

            // Lets the user resize the edit area, never below 310 by 310 pixels.
            Sizor sizor = Sizor.AttachTo(EditArea);
            sizor.minwidth = sizor.minheight = MinimumImageSize;

            // Images dropped anywhere on the page body go to the inherited DropImage handler.
            DropTarget.Listen(jQuery.FromElement(Document.Body), DropImage);
        }

        /// <summary>
        /// Returns a fresh picker: a label line with two Transparent spans titled "none" and
        /// "transparent", then a 10-row by 7-column table of swatches whose title is their own
        /// rgb() value.
        /// </summary>
        protected jQueryObject ColorPickerTable(string label)
        {
            // The label is concatenated into the HTML unescaped, so it can carry markup.
            string html = "";
            html += "<div class='MiColorPicker'>";
            html += "<div>"+label+" ";
            html += "<span class='Transparent' title='none'>x</span>";
            html += "<span class='Transparent' title='transparent'>&#9744;</span>";
            html += "</div>";
            html += @"
<table class='ColorPickerTable' cellspacing=""0"" cellpadding=""0"">
    <tbody>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 255, 255);"" title=""rgb(255, 255, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(204, 204, 204);"" title=""rgb(204, 204, 204)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(192, 192, 192);"" title=""rgb(192, 192, 192)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(153, 153, 153);"" title=""rgb(153, 153, 153)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 102, 102);"" title=""rgb(102, 102, 102)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 51, 51);"" title=""rgb(51, 51, 51)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(0, 0, 0);"" title=""rgb(0, 0, 0)"">
                </div>
            </td>
        </tr>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 204, 204);"" title=""rgb(255, 204, 204)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 102, 102);"" title=""rgb(255, 102, 102)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 0, 0);"" title=""rgb(255, 0, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(204, 0, 0);"" title=""rgb(204, 0, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(153, 0, 0);"" title=""rgb(153, 0, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 0, 0);"" title=""rgb(102, 0, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 0, 0);"" title=""rgb(51, 0, 0)"">
                </div>
            </td>
        </tr>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 204, 153);"" title=""rgb(255, 204, 153)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 153, 102);"" title=""rgb(255, 153, 102)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 153, 0);"" title=""rgb(255, 153, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 102, 0);"" title=""rgb(255, 102, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(204, 102, 0);"" title=""rgb(204, 102, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(153, 51, 0);"" title=""rgb(153, 51, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 51, 0);"" title=""rgb(102, 51, 0)"">
                </div>
            </td>
        </tr>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 255, 153);"" title=""rgb(255, 255, 153)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 255, 102);"" title=""rgb(255, 255, 102)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 204, 102);"" title=""rgb(255, 204, 102)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 204, 51);"" title=""rgb(255, 204, 51)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(204, 153, 51);"" title=""rgb(204, 153, 51)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(153, 102, 51);"" title=""rgb(153, 102, 51)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 51, 51);"" title=""rgb(102, 51, 51)"">
                </div>
            </td>
        </tr>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 255, 204);"" title=""rgb(255, 255, 204)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 255, 51);"" title=""rgb(255, 255, 51)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 255, 0);"" title=""rgb(255, 255, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 204, 0);"" title=""rgb(255, 204, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(153, 153, 0);"" title=""rgb(153, 153, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 102, 0);"" title=""rgb(102, 102, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 51, 0);"" title=""rgb(51, 51, 0)"">
                </div>
            </td>
        </tr>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(153, 255, 153);"" title=""rgb(153, 255, 153)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 255, 153);"" title=""rgb(102, 255, 153)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 255, 51);"" title=""rgb(51, 255, 51)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 204, 0);"" title=""rgb(51, 204, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(0, 153, 0);"" title=""rgb(0, 153, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(0, 102, 0);"" title=""rgb(0, 102, 0)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(0, 51, 0);"" title=""rgb(0, 51, 0)"">
                </div>
            </td>
        </tr>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(153, 255, 255);"" title=""rgb(153, 255, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 255, 255);"" title=""rgb(51, 255, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 204, 204);"" title=""rgb(102, 204, 204)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(0, 204, 204);"" title=""rgb(0, 204, 204)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 153, 153);"" title=""rgb(51, 153, 153)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 102, 102);"" title=""rgb(51, 102, 102)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(0, 51, 51);"" title=""rgb(0, 51, 51)"">
                </div>
            </td>
        </tr>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(204, 255, 255);"" title=""rgb(204, 255, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 255, 255);"" title=""rgb(102, 255, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 204, 255);"" title=""rgb(51, 204, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 102, 255);"" title=""rgb(51, 102, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 51, 255);"" title=""rgb(51, 51, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(0, 0, 153);"" title=""rgb(0, 0, 153)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(0, 0, 102);"" title=""rgb(0, 0, 102)"">
                </div>
            </td>
        </tr>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(204, 204, 255);"" title=""rgb(204, 204, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(153, 153, 255);"" title=""rgb(153, 153, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 102, 204);"" title=""rgb(102, 102, 204)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 51, 255);"" title=""rgb(102, 51, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 0, 204);"" title=""rgb(102, 0, 204)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 51, 153);"" title=""rgb(51, 51, 153)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 0, 153);"" title=""rgb(51, 0, 153)"">
                </div>
            </td>
        </tr>
        <tr>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 204, 255);"" title=""rgb(255, 204, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(255, 153, 255);"" title=""rgb(255, 153, 255)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(204, 102, 204);"" title=""rgb(204, 102, 204)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(204, 51, 204);"" title=""rgb(204, 51, 204)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(153, 51, 153);"" title=""rgb(153, 51, 153)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(102, 51, 102);"" title=""rgb(102, 51, 102)"">
                </div>
            </td>
            <td>
                <div class=""ClrSwa"" style=""background-color: rgb(51, 0, 51);"" title=""rgb(51, 0, 51)"">
                </div>
            </td>
        </tr>
    </tbody>
</table>
";
            html += "</div>";
            // Width 112 fits seven swatch cells exactly: each .ClrSwa is 10px plus 2px borders on
            // each side plus 1px margins on each side, 16px, and 7 times 16 is 112 with zero cell
            // padding.
            return jQuery.FromHtml(html).CSS(new Dictionary("width", 112));
        }


              // UI
        private void CopyDualFont(jQueryEvent e)
        {
            if (TextBlock.DualFonts[_frontFont] != null)
                TextArea2.Value(TextArea1.GetValue()).Show();
            else
                TextArea2.Hide();
        }
        /// <summary>
        /// Copying the whole style attribute also copies TextArea1's colour and background, so
        /// colour and font-family are overridden afterwards and ChangeTransColor is rerun to put
        /// the transparency colour back on the right layer.
        /// </summary>
        private void CopyDualStyles()
        {
            if (TextBlock.DualFonts[_frontFont] != null)
            {
                TextArea2.Attribute("style", TextArea1.GetAttribute("style"));
                TextArea2.Value(TextArea1.GetValue());
                TextArea2.CSS(new Dictionary(
                    "color", _backColor,
                    "font-family", TextBlock.DualFonts[_frontFont]
                ));
				ChangeTransColor();
            }
        }

        /// <summary>
        /// Builds all property controls in order; most are triggered once right after creation so
        /// their default value is applied to the tile immediately.
        /// </summary>
        protected void FillUserProps()
        {
            Inform.Event(Script.Literal("arguments"));
            // SList turns entries like "LondrinaShadow:LondrinaShadow *" into option text
            // "LondrinaShadow *" with value "LondrinaShadow".
            AddSelect("font family", 
                SList(new []{
                "JandaManateeBubble",
				"JandaManateeSolid",
                "JustKidding",
                "Gunmetal",
                "BackoffShadow:BackoffShadow *",
                "BackoffTimes",
				"StartlingFont",
				"StartlingFontOpen",
				"LondrinaOutline:LondrinaOutline *",
				"LondrinaShadow:LondrinaShadow *",
				"LondrinaSketch:LondrinaSketch *",
				"LondrinaSolid",
                "times new roman"},
				"{0}", "{0}"),
				e => {
                    // The selected value becomes the new DualFonts key, so the mirror and
                    // transparency layer are recomputed for the new font.
                    _frontFont = jQuery.FromElement(e.Target).GetValue();
                    TextArea1.CSS("font-family", _frontFont);
					CopyDualFont();
					ChangeTransColor();
				}
			).Value(_frontFont).Change();

            // Sizes 8 to 48 make 41 cells labelled "8" to "48" with values "8pt" to "48pt".
            AddRange("font size", "FontSize", NList(8, 48, "{0}", "{0}pt"),
                (e, v) =>
                {
                    TextCssSelect(e, "td.FontSize", new Dictionary(
                        "font-size", v
                    ));
                })
                .Find("td:contains(22)")
                .First().Trigger("mousedown");

            TextArea1.CSS("line-height", "1");

            // The three alignment buttons are built inside a centred wrapper; clicking the centre
            // button selects it and applies text-align center as the default.
            AddCentering(delegate
            {
                AddImgBtn("align left", UiUrl("text_align_left.png"), e => TextCssSelect(e, "img.PnxProp", new Dictionary(
                    "text-align", "left"
                )));

                AddImgBtn("align center", UiUrl("text_align_center.png"), e => TextCssSelect(e, "img.PnxProp", new Dictionary(
                    "text-align", "center"
                ))).Click();

                AddImgBtn("align right", UiUrl("text_align_right.png"), e => TextCssSelect(e, "img.PnxProp", new Dictionary(
                    "text-align", "right"
                )));
            });

            // Values run from "0px" to "100px"; the same margin is written to both text divs so
            // the mirror stays aligned with TextArea1.
            AddSelect("<span style='font-size:80%'>vert margin</span>", NList(0, 100, "{0}", "{0}px"), e =>
            {
                string val = jQuery.FromElement(e.Target).GetValue();
                _txDiv1.CSS(new Dictionary(
                    "margin-top", val,
                    "margin-bottom", val
                ));
                _txDiv2.CSS(new Dictionary(
                    "margin-top", val,
                    "margin-bottom", val
                ));

            }).Value("30px").Change();

            AddSelect("<span style='font-size:80%'>horiz margin</span>", NList(0, 100, "{0}", "{0}px"), e =>
            {
                string val = jQuery.FromElement(e.Target).GetValue();
                _txDiv1.CSS(new Dictionary(
                    "margin-left", val,
                    "margin-right", val
                ));
                _txDiv2.CSS(new Dictionary(
                    "margin-left", val,
                    "margin-right", val
                ));
            }).Value("30px").Change();

            // A value of "0px" parses to 0 and sets border-style none; any larger width sets
            // solid.
            AddRange("frame width", "FrameWidth", NList(0, 24, "{0}", "{0}px"),
                (e, v) =>
                {
                    BkgndCssSelect(e, "td.FrameWidth", new Dictionary(
                        "border-width", v,
                        "border-style", Number.ParseInt(v) > 0 ? "solid" : "none"
                    ));
                })
                .Find("td:contains(0)").First().Trigger("mousedown");

            // Four tab links each call ShowTab to reveal one picker; the first starts marked
            // TlTabShown to match the first picker starting TlTabOn.
            jQueryObject chooserButtons = jQuery.FromHtml("<div class='TlColorTabs'/>").AppendTo(Props);
            jQuery.FromHtml("<a href='javascript:;' class='TlTabShown'/>").AppendTo(chooserButtons)
                .Attribute("title", "font color")
                .Click(ShowTab("TlColorTab", "TlFrontColor"))
                .CSS("background", "url('" + UiUrl("font_colors_outline.png") + "')");
            jQuery.FromHtml("<a href='javascript:;'/>").AppendTo(chooserButtons)
                .Click(ShowTab("TlColorTab", "TlFillColor"))
                .Attribute("title", "font fill color")
                .CSS("background", "url('" + UiUrl("font_colors.png") + "')");
            jQuery.FromHtml("<a href='javascript:;'/>").AppendTo(chooserButtons)
                .Click(ShowTab("TlColorTab", "TlFrameColor"))
                .Attribute("title", "frame color")
                .CSS("background", "url('" + UiUrl("picture_frame.png") + "')");
            jQuery.FromHtml("<a href='javascript:;'/>").AppendTo(chooserButtons)
                .Click(ShowTab("TlColorTab", "TlTransColor"))
                .Attribute("title", "transparency color")
                .CSS("background", "url('" + UiUrl("document_background.png") + "')");

            jQueryObject chooser = jQuery.FromHtml("<div class='TlColorTabber'/>").AppendTo(Props);
            // Each picker's click handler reads the clicked swatch from the event target; the
            // initial colour for each layer is stored and applied right after its picker is built.
            ColorPickerTable("font color")
                .AppendTo(chooser).Click(ChangeFontColor)
                .AddClass("TlColorTab TlFrontColor TlTabOn");
            _frontColor = "#000";
            TextArea1.CSS("color", _frontColor);
            ColorPickerTable("fill color *")
                .AppendTo(chooser).Click(ChangeBackColor)
                .AddClass("TlColorTab TlFillColor");
            _backColor = "#FFF";
            TextArea2.CSS("color", _backColor);
            ColorPickerTable("frame color")
                .AppendTo(chooser).Click(ChangeFrameColor)
                .AddClass("TlColorTab TlFrameColor");
            _borderColor = "rgba(0,0,0,1)";
            Background.CSS("border-color", _borderColor);
			ColorPickerTable("transparency")
                .AppendTo(chooser).Click(ChangeTransColor)
				.AddClass("TlColorTab TlTransColor");
			// Starts fully transparent, and the no-argument call applies it to the front layer for
			// the current font.
			_transColor = "rgba(255,255,255,0)";
            ChangeTransColor();

            // Clicking the thumbnail opens the tile chooser; the thumbnail starts on the same
            // template image as the tile.
            jQueryObject chosenImg = jQuery.FromHtml("<div class='TlChoosePic'/>")
                .AppendTo(Props)
                .Attribute("title", "click to choose tile background")
                .Click(TileChooser.PopEv);
            ImgManager.TileImg.ThumbnailImg = jQuery.FromHtml("<img/>")
                .AppendTo(chosenImg)
                .Attribute("src", Uri.Join(Dirt.PluginUrl, "images/templates/bloom.jpg"));
        }
		/// <summary>
		/// Joins the plugin's images/ui/ folder with the file name, e.g. "text_align_left.png".
		/// </summary>
		public static string UiUrl(string img)
		{
			return Uri.Join(Dirt.PluginUrl, "images/ui/", img);
		}
        /// <summary>
        /// Returns a handler that removes TlTabOn from every element of class grp inside Props,
        /// adds it to elements of class tab, and moves TlTabShown from the clicked link's siblings
        /// to the link itself.
        /// </summary>
        private jQueryEventHandler ShowTab(string grp, string tab)
        {
            return delegate(jQueryEvent e)
            {
                jQuery.Select("." + grp, Props).RemoveClass("TlTabOn");
                jQuery.Select("." + tab, Props).AddClass("TlTabOn");
                jQueryObject curr = jQuery.FromElement(e.Target);
                curr.Siblings().RemoveClass("TlTabShown");
                curr.AddClass("TlTabShown");
            };
        }

        /// <summary>
        /// Inclusive range with keys and values formatted from the same number, e.g. NList(0, 24,
        /// "{0}", "{0}px") gives 25 pairs from "0" to "0px" through "24" to "24px".
        /// </summary>
        Dictionary<string, string> NList(int st, int en, string nTpl, string vTpl)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            for (int i = st; i <= en; i++)
                ret[string.Format(nTpl, i)] = string.Format(vTpl, i);
            return ret;
        }
        Dictionary<string, string> SList(string[] list, string nTpl, string vTpl)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            foreach (string l in list)
            {
                string[] s = l.Split(":");
                // When s[1] is null the display name falls back to s[0]; the value is always the
                // part before the colon.
                string n = s[1] ?? s[0];
                string v = s[0];
                // Duplicate formatted names overwrite the earlier entry.
                ret[string.Format(nTpl, n)] = string.Format(vTpl, v);
            }
            return ret;
        }

        /// <summary>
        /// Temporarily swaps Props for a detached PnxPropCenter div so the Add* helpers called by
        /// fn append into it, then appends the div to the real Props and restores it; fn must
        /// return normally for Props to be restored.
        /// </summary>
        jQueryObject AddCentering(Action fn)
        {
            jQueryObject temp = Props;
            Props = jQuery.FromHtml("<div class='PnxPropCenter'/>");
            fn();
            jQueryObject ret = Props.AppendTo(temp);
            Props = temp;
            return ret;
        }
        /// <summary>
        /// Every change runs fn and then CopyDualStyles; options are added in dictionary order with
        /// the value as the option value and the key as its HTML.
        /// </summary>
        jQueryObject AddSelect(string label, Dictionary<string, string> options, jQueryEventHandler fn)
        {
            jQueryObject sel = jQuery.FromHtml("<select class='TileProp'/>").AppendTo(Props);
            sel.Change(e =>
            {
                fn(e);
                CopyDualStyles();
            });
            jQuery.FromHtml("<label class='TileProp'/>")
                .InsertBefore(sel)
                .Html(label);

            foreach (KeyValuePair<string, string> kvp in options)
            {
                string n = kvp.Key;
                string v = kvp.Value;
                jQuery.FromHtml("<option/>")
                    .Attribute("value", v)
                    .Html(n)
                    .AppendTo(sel);
            }

            return sel;
        }

        /// <summary>
        /// Lays the options out as clickable table cells carrying their value in jQuery data; the
        /// returned outer div lets callers find a cell and trigger its mousedown to set a default.
        /// </summary>
        jQueryObject AddRange(string label, string className, Dictionary<string, string> options,
            Action<jQueryEvent, string> fn)
        {
            jQueryObject outer = jQuery.FromHtml("<div class='PnxPropOuter'/>").AppendTo(Props);
            jQueryObject table = jQuery.FromHtml("<table class='PnxPropTable'/>").AppendTo(outer);
            jQuery.FromHtml("<label class='TileProp'/>")
                .InsertBefore(outer)
                .Html(label);

            jQueryObject tr = jQuery.FromHtml("<tr/>");
            int i = 0;
            jQueryEventHandler listen = null;
            
            foreach (KeyValuePair<string, string> kvp in options)
            {
                // A new row starts at indexes 0, 8, 16 and so on; at index 0 the still-empty first
                // row is appended, and 41 font sizes give rows of 8, 8, 8, 8, 8 and 1 cells.
                if (new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 72, 80 }.Contains(i++))
                {
                    table.Append(tr);
                    tr = jQuery.FromHtml("<tr/>");
                }
                string n = kvp.Key;
                string v = kvp.Value;
                var opt = jQuery.FromHtml("<td class='PnxProp'/>")
                    .AddClass(className)
                    .Html(n)
                    .AppendTo(tr)
                    .Data("value", v);
                    // One listener is created and shared by all cells; it reads the clicked cell's
                    // stored value and passes it to fn before syncing the mirror.
                    if(listen == null)
                        listen = delegate(jQueryEvent e)
                        {
                            fn(e, (string)jQuery.FromElement(e.Target).GetDataValue("value"));
                            CopyDualStyles();
                        };
                    opt.MouseDown(listen);
            }
            table.Append(tr);

            return outer;
        }

        /// <summary>
        /// Image button appended to the current Props, which is the centring div while inside
        /// AddCentering; each click runs fn then CopyDualStyles.
        /// </summary>
        jQueryObject AddImgBtn(string title, string src, jQueryEventHandler fn)
        {
            jQueryObject btn = jQuery.FromHtml("<img class='PnxProp'/>")
                .AppendTo(Props).Attribute("src", src)
                .Attribute("title", title);
            btn.Click(e =>
            {
                fn(e);
                CopyDualStyles();
            });
            return btn;
        }

        jQueryObject AddLineBreak()
        {
            return jQuery.FromHtml("<br/>").AppendTo(Props);
        }

        /// <summary>
        /// Marks the clicked control as the only Selected one matching selector inside Props, then
        /// applies the CSS to TextArea1 later; the caller's immediate CopyDualStyles runs before
        /// that CSS lands, so the deferred CopyDualStyles is what carries the new style to the
        /// mirror.
        /// </summary>
        jQueryObject TextCssSelect(jQueryEvent e, string selector, Dictionary css)
        {
            jQueryObject img = jQuery.FromElement(e.Target);
            jQuery.Select(selector + ".Selected", Props).RemoveClass("Selected");
            img.AddClass("Selected");
            // the click might be async
            DomElement.Defer(() =>
            {
                TextArea1.CSS(css);
                CopyDualStyles();
            });
            return img;
        }

        /// <summary>
        /// Same selection marking as TextCssSelect, but the deferred CSS goes to Background, which
        /// has no mirror to sync.
        /// </summary>
        jQueryObject BkgndCssSelect(jQueryEvent e, string selector, Dictionary css)
        {
            jQueryObject img = jQuery.FromElement(e.Target);
            jQuery.Select(selector + ".Selected", Props).RemoveClass("Selected");
            img.AddClass("Selected");
            // the click might be async
            DomElement.Defer(() => Background.CSS(css));
            return img;
        }

        /// <summary>
        /// The colour is stored so the front colour is kept in _frontColor alongside the CSS.
        /// </summary>
        private void ChangeFontColor(jQueryEvent e)
        {
            string val = ColorTable.GetColorEv(e);
            TextArea1.CSS("color", val);
            _frontColor = val;
        }
        /// <summary>
        /// Fill colour goes on TextArea2 and is stored because CopyDualStyles overwrites
        /// TextArea2's style and must reapply it.
        /// </summary>
        private void ChangeBackColor(jQueryEvent e)
        {
            string val = ColorTable.GetColorEv(e);
            TextArea2.CSS("color", val);
            _backColor = val;
        }
		private void ChangeTransColor(jQueryEvent e)	// empty = reapply
		{
            // With an event the picked colour is stored first: "none" or "transparent" becomes
            // rgba(0,0,0,0), any other colour is given alpha 0.45, e.g. rgb(255, 0, 0) becomes red
            // at 0.45 alpha.
            if (Arguments.Length > 0)
            {
                string val = ColorTable.GetColorEv(e);
                if (val == "none" || val == "transparent")
                    val = "rgba(0,0,0,0)";
                else
                    val = (new NColor()).Parse(val).A(0.45).ToRgba();
                _transColor = val;
            }
            // With a paired font the colour goes on TextArea2 and TextArea1's background is
            // cleared; without one it goes on TextArea1, so only one layer ever carries it.
            if (TextBlock.DualFonts[_frontFont] != null)
            {
                TextArea2.CSS("background-color", _transColor);
                TextArea1.CSS("background-color", "");
            }
            else
            {
                TextArea1.CSS("background-color", _transColor);
                TextArea2.CSS("background-color", "");
            }
		}
        /// <summary>
        /// If the frame currently has zero width, a deferred mousedown on the first FrameWidth cell
        /// containing "8" (the 8px cell, since 0 to 7 do not contain it) makes the chosen colour
        /// visible.
        /// </summary>
        private void ChangeFrameColor(jQueryEvent e)
        {
            string val = ColorTable.GetColorEv(e);
            Background.CSS("border-color", val);
            int bW = Number.ParseInt(Background.GetCSS("border-top-width"));
            if (bW == 0)
                DomElement.Defer(() =>
                {
                    jQuery.Select("#TileMakerProps td.FrameWidth:contains(8)").First().Trigger("mousedown");
                });
            _borderColor = val;
        }

        /// <summary>
        /// Re-enables the next button with the face stored in the "face" data of
        /// TileMaker.NextBtnFace, or "next" when that data is null.
        /// </summary>
        public void ButtonDefault()
        {
            Dollop.GetDollop(TileMaker.NextBtnEl)
                .Enable((string)TileMaker.NextBtnFace.GetDataValue("face") ?? "next");
        }
        /// <summary>
        /// Disables the next button and shows ImgManager.CopyingImgFace on it.
        /// </summary>
        public void ButtonCopy()
        {
            Dollop.GetDollop(TileMaker.NextBtnEl).Disable(ImgManager.CopyingImgFace);
        }
        /// <summary>
        /// Has an empty body, so the call at the start of CreateEditArea has no effect.
        /// </summary>
        public static void Tests()
        {
        }
    }
}
