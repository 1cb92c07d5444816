/*
 * Holds plain data types and string constants for a tile-making plugin, along with one stylesheet
 * stored as a C# string. PnxUserData carries a user profile and its purchases. Those purchases are
 * keyed by string and hold PnxPurchaseData values, the same dictionary shape that
 * PnxPurchaseRecord declares. PingItems, PurchaseItems and ServiceIds are static classes of string
 * constants that callers compare or send instead of typing literals. TileMakerCss.ClassCss holds
 * the whole sheet as a single constant. Nothing here runs logic or holds shared mutable state, so
 * no call order applies.
 */
using System.Collections.Generic;

namespace LanneVan {

    /// <summary>
    /// Every member is a public field with no constructor, so a fresh instance has null for each
    /// string and for the purchases dictionary. The snake_case field names mean any mapper that
    /// matches keys by member name must use these exact spellings.
    /// </summary>
    public class PnxUserData {
        public string description;
        public string email;
        public string first_name;
        public string gender;
        public string icon;
        public string id;
        public string last_name;
        public string link;
        public string locale;
        public string name;
        public string privacy;
        /// <summary>
        /// This stays null until something assigns it, so readers must null-check before
        /// enumerating or indexing. Keys are plain strings with the default comparer, so lookups
        /// are case-sensitive and a repeated key replaces the earlier entry.
        /// </summary>
        public Dictionary<string, PnxPurchaseData> purchases;
        public string street;
        public string updated_time;
        public string username;
    }

    /// <summary>
    /// Declares only the string-keyed purchases dictionary, the same type as PnxUserData.purchases.
    /// PnxUserData does not derive from this class, so code that takes a PnxPurchaseRecord will not
    /// accept a PnxUserData.
    /// </summary>
    public abstract class PnxPurchaseRecord {
        public Dictionary<string, PnxPurchaseData> purchases;
    }

    /// <summary>
    /// Holds the fields of one purchase entry, with zero, false and null as the defaults until
    /// assigned. Because date is an int rather than a DateTime, any conversion to a point in time
    /// happens in the code that reads it.
    /// </summary>
    public abstract class PnxPurchaseData {
        public int count;
        public int date;
        public bool duplicate;
        public string status;
        public string txnId;
    }

    /// <summary>
    /// Each constant's value is spelled exactly like its own name, for example CreateTile is
    /// "CreateTile". Renaming a member without changing its value therefore keeps the sent string
    /// stable. Because these are const, their values are compiled into every referencing assembly,
    /// so changing a value means rebuilding those callers too.
    /// </summary>
    public static class PingItems {
        public const string StartFbSession = "StartFbSession";
        public const string StartGuestSession = "StartGuestSession";
        public const string CreateTile = "CreateTile";
        public const string AskLogin = "AskLogin";
        public const string ClickLogin = "ClickLogin";
        public const string AskPay = "AskPay";
        public const string CompletePay = "CompletePay";
        public const string CancelPay = "CancelPay";
        public const string AskShareFB = "AskShareFB";
        public const string CompleteShareFB = "CompleteShareFB";
        public const string CancelShareFB = "CancelShareFB";
        public const string SendEmailTile = "SendEmailTile";
        public const string DisplayFreeTiles = "DisplayFreeTiles";
        public const string SelectFreeTile = "SelectFreeTile";
        public const string SelectCustomTile = "SelectCustomTile";
    }

    /// <summary>
    /// Two item names whose string values match their member names. Like the other constant
    /// classes, they are compile-time constants that get copied into the code that uses them.
    /// </summary>
    public static class PurchaseItems {
        public const string CustomTile = "CustomTile";
        public const string TileSubscription = "TileSubscription";
    }

    /// <summary>
    /// The two-letter codes are the values that get stored or compared, not the member names.
    /// Renaming a member is harmless, but editing a code changes what matches. The four codes are
    /// distinct, so a code maps back to a single member.
    /// </summary>
    public static class ServiceIds {
        public const string Guest = "GU";
        public const string Facebook = "FB";
        public const string MelneBex = "PN";
        public const string GooglePlus = "GP";
    }

    /// <summary>
    /// Supplies the plugin's page styling as one string instead of a separate file.
    /// </summary>
    public static class TileMakerCss {
		public const string ClassCss = @"
body {
	background-image: url('%PluginUrl%/images/SeamlessGreenPaper.jpg');
}

.post-1291 { /* purchase page */
    width: 500px;
	-webkit-border-radius: 20px;
	-moz-border-radius: 20px;
	border-radius: 20px;
}

.deep-shadow {
	-moz-box-shadow: 2px 2px 10px 7px #777777;
	-webkit-box-shadow: 2px 2px 10px 7px #777777;
	box-shadow: 2px 2px 10px 7px #777777;
}


#header {
	text-shadow: 0 2px 2px rgba(0,0,0,.2);
	-moz-box-shadow: 2px 2px 10px 4px #333;
	-webkit-box-shadow: 2px 2px 10px 4px #333;
	box-shadow: 2px 2px 10px 4px #333;
}

#header h1 {
	text-shadow: 2px 2px 3px rgba(0,0,0,.5);
}

#content {
    text-align: center;
}

#page {
    display: inline-block;
	margin: 20px auto;
	padding: 10px 20px;
    text-align: left;
	text-shadow: 0 1px 1px rgba(0,0,0,.2);
	background-color: rgb(255,255,255);
    background: url('%PluginUrl%/images/paper.jpg');
    /*
	background: -moz-linear-gradient(top,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
	background: -webkit-gradient(linear,left top,left bottom,color-stop(0%,rgba(255,255,255,1)),color-stop(100%,rgba(159,210,242,1)));
	background: -webkit-linear-gradient(top,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
	background: -o-linear-gradient(top,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
	background: -ms-linear-gradient(top,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
	background: linear-gradient(to bottom,rgba(255,255,255,1) 0%,rgba(159,210,242,1) 100%);
	filter: progid:DXImageTransform.Microsoft.gradient(startColorstr='#ffffff',endColorstr='#9fd2f2',GradientType=0);
    */
	-moz-box-shadow: 2px 2px 10px 4px #333;
	-webkit-box-shadow: 2px 2px 10px 4px #333;
	box-shadow: 2px 2px 10px 4px #333;
}
#page p {
    margin-top: 12px;
    margin-bottom: 12px;
}

div.FullRoundedPageArea {
	-webkit-border-radius: 20px;
	-moz-border-radius: 20px;
	border-radius: 20px;
}
div.PnxSpreader {
    position: relative;
    width: 100%;
    height: 100%;
    margin: 0;
    padding: 0;
}

#TileMakerTable {
}
#TileMakerTable > tbody > tr > td {
    position: relative;
    padding: 14px 14px 14px 14px;
	-moz-box-shadow: inset 0 -2px 10px 4px #333;
	-webkit-box-shadow: inset 0 -2px 10px 4px #333;
	box-shadow: inset 0 -2px 10px 4px #333;
	-webkit-border-radius: 20px;
	-moz-border-radius: 20px;
	border-radius: 20px;
}
#TileMakerTable > tbody > tr > #TileMakerMain, #TileMakerProps {
    position: relative;
    vertical-align: top;
    padding-top: 8px;
}
#TileMakerTable > tbody > tr > td#TileMakerMain {
    background-color: #FFF;
}
#TileMakerTable > tbody > tr > td#TileMakerProps {
    width: 100px;
    background: #B2B371;
}
#TileMakerTable > tbody > tr > td#TileMakerShow {
    display: none;
    background-color: #FFF;
}
#TileMakerTable > tbody > tr > td#TileMakerShare {
    display: none;
    padding-left: 30px;
	background: #fefcea;
	background: -moz-linear-gradient(top,#fefcea 21%,#ffff99 100%);
	background: -webkit-gradient(linear,left top,left bottom,color-stop(21%,#fefcea),color-stop(100%,#ffff99));
	background: -webkit-linear-gradient(top,#fefcea 21%,#ffff99 100%);
	background: -o-linear-gradient(top,#fefcea 21%,#ffff99 100%);
	background: -ms-linear-gradient(top,#fefcea 21%,#ffff99 100%);
	background: linear-gradient(to bottom,#fefcea 21%,#ffff99 100%);
}

#CreateTile {
    margin: 16px 0 16px 0;
    background-color: #CCC;
}

#ShareBtn {
    margin-top: 8px;
    margin-bottom: 8px;
}

#TileView {
    margin: 0 auto;
    text-align: center;
}
#TileImg {
    margin: 0 auto;
}

div.EditArea {
    position: relative;
    width: 500px;
    height: 500px;
}
div.EditArea>div.TileBack {
    position: absolute;
    top: 0;
    left: 0;
    right: 0;
    bottom: 0;
}
div.EditArea>div.TileBack>img {
    position: absolute;
    display: block;
    top: 0;
    left: 0;
    width: 100%;
    height: 100%;
}
div.EditArea div.TxDiv {
    position: absolute;
    top: 0;
    left: 0;
    right: 0;
    bottom: 0;
    padding: 0;
    margin: 0;
}
div.EditArea textarea.EditText {
    position: absolute;
    top: 0;
    left: 0;
    width: 100%;
    height: 100%;
    background: transparent;
    resize: none;
    font-family: JandaManateeBubble;
    font-size: 14pt;
    border: none;
    padding: 1px 3px;
    margin: -1px -3px;
    overflow: hidden;
}

/*
 * Properties column
 */

#TileMakerProps label.TileProp {
    display: inline-block;
    margin: 8px 5px 1px 0;
}
#TileMakerProps select.TileProp {
    display: inline-block;
    margin: 0 0 0 0;
}
#TileMakerProps div.PnxPropOuter {
    display: block;
    text-align: center;
    margin: 2px auto 8px auto;
}
#TileMakerProps table.PnxPropTable {
    margin: 0;
    padding: 0;
    border: none;
    border-collapse: collapse;
    border: 1px dotted rgba(0,0,0,0.2);
}

#TileMakerProps div.PnxPropCenter {
    text-align: center;
    margin: 8px auto;
}

#TileMakerProps td.PnxProp {
    position: relative;
    width: 14px;
    height: 15px;
    padding: 0 1px;
    border: 1px dotted rgba(0,0,0,0.2);
    text-align: center;
    cursor: default;
    font-size: 11pt;
}
#TileMakerProps td.PnxProp:hover {
    outline: 1px solid rgba(255,215,0,0.75);
    background-color: rgba(255,255,255,0.45);
}
#TileMakerProps td.PnxProp.Selected {
/*    position: absolute;
    width: 18px;
    height: 17px;
    font-size: 13pt;
    margin: -2px 0 0 -2px;
*/    outline: 1px solid rgba(255,215,0,1);
    background-color: rgba(255,215,0,0.25);
}

/* image buttons */
#TileMakerProps img.PnxProp {
    opacity: 0.65;
    border: 1px solid transparent;
}
#TileMakerProps img.PnxProp:hover {
    border: 1px solid rgba(255,215,0,0.65);
    background-color: #CCC;
}
#TileMakerProps img.PnxProp.Selected {
    opacity: 1.00;
}

/*
 * Color Tabs Box
*/

#TileMakerProps div.TlColorTabs {
    margin: 10px auto 0 auto;
    width: 136px;
    overflow: hidden;
    white-space: nowrap;
}
#TileMakerProps div.TlColorTabs a {
    position: relative;
    display: inline-block;
    width: 32px;
    height: 32px;
    margin: 0;
    padding: 0 0 0 0;
    border: 1px solid transparent;
    border-bottom-color: #666;
    -webkit-border-top-left-radius: 5px;
    -webkit-border-top-right-radius: 5px;
    -moz-border-radius-topleft: 5px;
    -moz-border-radius-topright: 5px;
    border-top-left-radius: 5px;
    border-top-right-radius: 5px;
}
#TileMakerProps div.TlColorTabs a.TlTabShown {
    border-color: #666;
    border-bottom-color: transparent;
}
#TileMakerProps div.TlColorTabber {
    position: relative;
    display: block;
    margin: -4px auto 10px auto;
    padding: 10px 0 0 0;
    width: 134px;
    border: 1px solid #666;
    border-top: none;
    font-family: helvetica,arial;
    font-size: 9pt;
}
#TileMakerProps div.TlColorTab {
    position: relative;
    display: none;
    margin: -3px auto 10px auto;
}
#TileMakerProps div.TlColorTab.TlTabOn {
    display: block;
}

/*
 * Choose Picture
 */

#TileMakerProps div.TlChoosePic {
    position: relative;
    width: 100px;
    margin: 0 auto;
    line-height: 0;
    border: 5px ridge #BBB;
}
#TileMakerProps div.TlChoosePic>img {
    position: relative;
    width: 100%;
}

/*
 * Bling
 */
#TyleKyle1 {
    float: right;
    position: absolute;
    right: -20px;
    top: -40px;
    width: 50px;
    z-index: 10;
}

/*
 * Facebook stuff
*/

#FbUserInfo {
    display: inline-block;
    float: right;
    color: #FFF;
    padding: 0;
    background-color: transparent;
    height: 24px;
    line-height: 24px;
    border: none;
}
#FbUserInfo img {
    float: left;
    height: 24px;
    margin: 0 9px 0 7px;
    margin-right: 9px;
}
#FbUserInfo a {
    color: #FFF;
    text-decoration: none;
}
#FbUserInfo.FbUserBubble {
   padding: 2px 4px;
    font-family: 'lucida grande',tahoma,verdana,arial,sans-serif;
    font-size: 9pt;
    font-weight: bold;
    white-space: nowrap;
    border: 1px solid #b7b7b7;
    vertical-align: middle;
background: #3B5998; /* Old browsers */
background: -moz-linear-gradient(top, #f0f0f0 0%, #f0f0f0 0%, #013493 100%); /* FF3.6+ */
background: -webkit-gradient(linear, left top, left bottom, color-stop(0%,#f0f0f0), color-stop(0%,#f0f0f0), color-stop(100%,#013493)); /* Chrome,Safari4+ */
background: -webkit-linear-gradient(top, #f0f0f0 0%,#f0f0f0 0%,#013493 100%); /* Chrome10+,Safari5.1+ */
background: -o-linear-gradient(top, #f0f0f0 0%,#f0f0f0 0%,#013493 100%); /* Opera 11.10+ */
background: -ms-linear-gradient(top, #f0f0f0 0%,#f0f0f0 0%,#013493 100%); /* IE10+ */
background: linear-gradient(to bottom, #f0f0f0 0%,#f0f0f0 0%,#013493 100%); /* W3C */
filter: progid:DXImageTransform.Microsoft.gradient( startColorstr='#f0f0f0', endColorstr='#013493',GradientType=0 ); /* IE6-9 */
	-webkit-border-radius: 10px;
	-moz-border-radius: 10px;
	border-radius: 10px;
}
span.PnxFacebookPicture img {
    vertical-align: middle;
}

/*
 * Popup boxes
*/

div.AskShareLogin h3, div.AskShareLogin p {
    font-family: 'times new roman';
    margin: 8px 24px;
    text-align: center;
}

/*
 * Custom Fonts
*/

@font-face {
    font-family: JandaManateeBubble;
    src: url('%PluginUrl%/fonts/JandaManateeBubble.ttf') format('opentype');
}
@font-face {
    font-family: JandaManateeSolid;
    src: url('%PluginUrl%/fonts/JandaManateeSolid.ttf') format('opentype');
}
@font-face {
    font-family: JustKidding;
    src: url('%PluginUrl%/fonts/JustKidding.ttf') format('opentype');
}
@font-face {
    font-family: LondrinaOutline;
    src: url('%PluginUrl%/fonts/LondrinaOutline.ttf') format('opentype');
}
@font-face {
    font-family: LondrinaShadow;
    src: url('%PluginUrl%/fonts/LondrinaShadow.ttf') format('opentype');
}
@font-face {
    font-family: LondrinaSketch;
    src: url('%PluginUrl%/fonts/LondrinaSketch.ttf') format('opentype');
}
@font-face {
    font-family: LondrinaSolid;
    src: url('%PluginUrl%/fonts/LondrinaSolid.ttf') format('opentype');
}
@font-face {
    font-family: Gunmetal;
    src: url('%PluginUrl%/fonts/Gunmetal.ttf') format('opentype');
}
@font-face {
    font-family: StartlingFont;
    src: url('%PluginUrl%/fonts/StartlingFont.ttf') format('opentype');
}
@font-face {
    font-family: StartlingFontOpen;
    src: url('%PluginUrl%/fonts/StartlingFontOpen.ttf') format('opentype');
}
@font-face {
    font-family: BackoffShadow;
    src: url('%PluginUrl%/fonts/BackoffShadow.ttf') format('opentype');
}
@font-face {
    font-family: BackoffTimes;
    src: url('%PluginUrl%/fonts/BackoffTimes.ttf') format('opentype');
}
        ";
    }
}
