/*
 * Runs the tile maker page end to end in the browser. It covers the starting layout, typing into
 * the front and back text areas, the property panel's fonts, sizes, margins, colours and frame,
 * and choosing or dropping a background. It also covers making the tile through MakeTile.php, the
 * beta sign-up form, guest and Facebook sessions, error mail and data-image upload. Each test
 * opens a fresh page through Site.OpenAsync and checks the page's DOM and computed styles, plus
 * what the server wrote to DataDir. The ping log and outbox carry over from earlier tests, so
 * counts are taken before acting and compared afterwards.
 */
using System.Text.Json.Nodes;
using PuppeteerSharp;
using Xunit;

namespace LanneVan.Tests
{
    [Collection("site")]
    public class TileMakerTests
    {
        /// <summary>
        /// Two textareas are stacked in the edit area: the front one comes last in document order
        /// and the back one, used by dual-font faces, comes first.
        /// </summary>
        const string FrontText = ".EditArea textarea:last";
        const string BackText = ".EditArea textarea:first";
        /// <summary>
        /// The tile's background image; its src shows which template or dropped picture is in use.
        /// </summary>
        const string TileImg = ".TileBack img";
        readonly Site _site;

        public TileMakerTests(Site site) { _site = site; }

        [Fact]
        public async Task PageOpensWithEditAreaAndPropertyPanel()
        {
            var errors = new List<string>();
            var page = await _site.OpenAsync("/", errors);
            // naturalWidth above zero means the template image has actually loaded, not just that
            // the element exists.
            await page.Until($"jQuery('{TileImg}')[0].naturalWidth > 0");
            Assert.Empty(errors);
            Assert.EndsWith("/wp-content/plugins/lannevan/images/templates/bloom.jpg", await page.Js<string>($"jQuery('{TileImg}').attr('src')"));
            // The front area starts with four blank lines above its prompt text.
            Assert.Equal("\n\n\n\nclick here and type", await page.Js<string>($"jQuery('{FrontText}').val()"));
            Assert.EndsWith("images/BurnLogo.png", await page.Js<string>("jQuery('.EditArea > img').attr('src')"));
            Assert.EndsWith("images/TyleKyle1.png", await page.Js<string>("jQuery('#TyleKyle1').attr('src')"));
            Assert.Equal("next", await page.Js<string>("jQuery('#CreateTile').text().trim()"));
            // Counts in order: 3 selects, 41 font-size cells, 25 frame-width cells, 3 property
            // images, 4 colour tabs and 1 chooser image.
            Assert.Equal(new[] { 3, 41, 25, 3, 4, 1 }, await page.Js<int[]>(@"['select.TileProp', 'td.FontSize', 'td.FrameWidth',
                'img.PnxProp', 'div.TlColorTab', 'div.TlChoosePic img'].map(s => jQuery('#TileMakerProps ' + s).length)"));
            // laid out by TileMakerCss, its %PluginUrl% filled
            Assert.Equal("collapse", await page.Js<string>("jQuery('#TileMakerProps table.PnxPropTable').css('border-collapse')"));
            // The fill-colour panel starts hidden, so later tests click its tab before its
            // swatches.
            Assert.Equal("none", await page.Js<string>("jQuery('#TileMakerProps div.TlFillColor').css('display')"));
            // The computed url must carry the full plugin path, ending just before the closing
            // quote.
            Assert.Contains("/wp-content/plugins/lannevan/images/SeamlessGreenPaper.jpg\")", await page.Js<string>("jQuery('body').css('background-image')"));
        }

        [Fact]
        public async Task WritingCopiesTextToTheBackAreaForDualFonts()
        {
            var page = await _site.OpenAsync("/");
            await page.ClickOn(FrontText);
            // Clicking into the front area clears the prompt text.
            Assert.Equal("", await page.Js<string>($"jQuery('{FrontText}').val()"));
            await page.Keyboard.TypeAsync("Hi\nthere");
            // Typed text, newlines included, is copied into the back area, which shows in
            // LondrinaSolid and white under the starting face.
            Assert.Equal("Hi\nthere", await page.Js<string>($"jQuery('{BackText}').val()"));
            Assert.True(await page.Js<bool>($"jQuery('{BackText}').is(':visible')"));
            Assert.Equal("LondrinaSolid", await page.Js<string>($"jQuery('{BackText}').css('font-family')"));
            Assert.Equal("rgb(255, 255, 255)", await page.Js<string>($"jQuery('{BackText}').css('color')"));

            // The first TileProp select picks the face. Gunmetal has no back area, so the back
            // textarea hides.
            await page.SelectAsync("#TileMakerProps select.TileProp", "Gunmetal");
            Assert.Equal("Gunmetal", await page.Js<string>($"jQuery('{FrontText}').css('font-family')"));
            Assert.False(await page.Js<bool>($"jQuery('{BackText}').is(':visible')"));
        }

        [Fact]
        public async Task PropertiesStyleTheTextAndTheFrame()
        {
            var page = await _site.OpenAsync("/");
            // :contains matches by substring. The expectations pair this click with a 40px
            // computed font size.
            await page.ClickOn("#TileMakerProps td.FontSize:contains(30)");
            await page.ClickOn("#TileMakerProps img.PnxProp[title='align right']");
            // The second and third selects set the top and left margins of the text blocks.
            await (await page.Jq("#TileMakerProps select.TileProp:eq(1)")).SelectAsync("10px");
            await (await page.Jq("#TileMakerProps select.TileProp:eq(2)")).SelectAsync("5px");
            await page.ClickOn("#TileMakerProps td.FrameWidth:contains(4)");
            await page.ClickOn(".TlFrontColor .ClrSwa[title='rgb(51, 0, 51)']");
            await page.ClickOn(".TlColorTabs a[title='font fill color']");
            await page.ClickOn(".TlFillColor .ClrSwa[title='rgb(51, 0, 51)']");
            await page.ClickOn(".TlColorTabs a[title='frame color']");
            await page.ClickOn(".TlFrameColor .ClrSwa[title='rgb(51, 0, 51)']");
            // A short pause so the last colour change is applied before the styles are read.
            await Task.Delay(100);
            Assert.Equal(new[] { "40px", "right", "rgb(51, 0, 51)", "rgb(51, 0, 51)" }, await page.Js<string[]>(
                $"[jQuery('{FrontText}').css('font-size'), jQuery('{FrontText}').css('text-align'), jQuery('{FrontText}').css('color'), jQuery('{BackText}').css('color')]"));
            // jQuery's map flattens each returned pair, so slice(0, 4) holds top and left of the
            // first two .TxDiv blocks: 10px, 5px, 10px, 5px.
            Assert.Equal(new[] { "10px", "5px", "10px", "5px" }, await page.Js<string[]>(
                "jQuery('.TxDiv').map((i, d) => [jQuery(d).css('margin-top'), jQuery(d).css('margin-left')]).get().slice(0, 4)"));
            // Frame width 4 gives a 4px solid border in the chosen frame colour.
            Assert.Equal(new[] { "4px", "solid", "rgb(51, 0, 51)" }, await page.Js<string[]>(
                "['border-top-width', 'border-top-style', 'border-top-color'].map(p => jQuery('.TileBack').css(p))"));
        }

        [Fact]
        public async Task TransparencyGoesBehindTheTextAndNoneClearsIt()
        {
            var page = await _site.OpenAsync("/");
            await page.ClickOn(".TlColorTabs a[title='transparency color']");
            await page.ClickOn(".TlTransColor .ClrSwa[title='rgb(51, 0, 51)']");
            string colours = $"[jQuery('{BackText}').css('background-color'), jQuery('{FrontText}').css('background-color')]";
            // With a back area present, the transparency colour lands on the back textarea at
            // alpha 0.45 and the front stays transparent.
            Assert.Equal(new[] { "rgba(51, 0, 51, 0.45)", "rgba(0, 0, 0, 0)" }, await page.Js<string[]>(colours));

            // a font without a back area takes the transparency itself
            await page.SelectAsync("#TileMakerProps select.TileProp", "Gunmetal");
            // Index 1 is the front textarea.
            Assert.Equal("rgba(51, 0, 51, 0.45)", (await page.Js<string[]>(colours))[1]);

            // The 'none' swatch returns the front to fully transparent.
            await page.ClickOn(".TlTransColor span.Transparent[title='none']");
            Assert.Equal("rgba(0, 0, 0, 0)", (await page.Js<string[]>(colours))[1]);
        }

        [Fact]
        public async Task FrameColourOnANoFrameTileSetsTheWidthToEight()
        {
            var page = await _site.OpenAsync("/");
            // The starting tile has no frame.
            Assert.Equal("0px", await page.Js<string>("jQuery('.TileBack').css('border-top-width')"));
            await page.ClickOn(".TlColorTabs a[title='frame color']");
            await page.ClickOn(".TlFrameColor .ClrSwa[title='rgb(51, 0, 51)']");
            // Picking a frame colour while the width is 0 sets 8px and marks the 8 cell as
            // selected.
            await page.Until("jQuery('.TileBack').css('border-top-width') == '8px'");
            Assert.True(await page.Js<bool>("jQuery('#TileMakerProps td.FrameWidth.Selected').text() == '8'"));
        }

        [Fact]
        public async Task ChoosingAFreeBackgroundSetsTheTile()
        {
            var page = await _site.OpenAsync("/");
            await page.ClickOn("div.TlChoosePic");
            // Waiting for more than one image means the pop-up's list has loaded, not just the
            // pop-up itself.
            await page.Until("jQuery('.TileChooserPop img').length > 1");
            Assert.Contains("Free Backgrounds", await page.Js<string>("jQuery('.TileChooserPop').text()"));
            var templates = Directory.GetFiles(Path.Combine(_site.DataDir, "templates")).Select(Path.GetFileName).ToList();
            // One pop-up image per file in DataDir/templates.
            Assert.Equal(templates.Count, await page.Js<int>("jQuery('.TileChooserPop img').length"));

            // Any template other than the starting bloom.jpg, so the change can be seen. First
            // throws if bloom.jpg is the only file.
            string chosen = templates.First(t => t != "bloom.jpg");
            await page.ClickOn($".TileChooserPop img[src$='{chosen}']");
            Assert.EndsWith("/images/templates/" + chosen, await page.Js<string>($"jQuery('{TileImg}').attr('src')"));
            Assert.EndsWith("/images/templates/" + chosen, await page.Js<string>("jQuery('div.TlChoosePic img').attr('src')"));
            // The pop-up stays open after a choice.
            Assert.Equal(1, await page.Js<int>("jQuery('.TileChooserPop').length"));
            // A click at the page's top-left corner, outside the pop-up, closes it and its glass
            // cover.
            await page.Mouse.ClickAsync(3, 3);
            Assert.Equal(0, await page.Js<int>("jQuery('.TileChooserPop, .PnxPopGlass').length"));
            // Pings reach the log asynchronously, so the test polls the file instead of reading it
            // once.
            await Site.Until(() => _site.Pings("SelectFreeTile").Count > 0, "the SelectFreeTile ping");
            var ping = _site.Pings("SelectFreeTile").Last();
            Assert.Equal(chosen, (string)ping["Data"]);
            // A guest's user id starts with GU.
            Assert.StartsWith("GU", (string)ping["UserId"]);
            Assert.True(double.Parse((string)ping["Utc"]) > 1.7e12);
            Assert.NotEmpty(_site.Pings("DisplayFreeTiles"));
        }

        /// <summary>
        /// Each expected size keeps the dropped image's aspect ratio: 1200×600 becomes 856×428
        /// (both 2:1), and 500×3000 becomes 341×2048.
        /// </summary>
        [Theory]
        [InlineData(1200, 600, 856, 428)]
        [InlineData(500, 3000, 341, 2048)]
        public async Task ADroppedImageFileBecomesAWebSizedJpeg(int width, int height, int webWidth, int webHeight)
        {
            var page = await _site.OpenAsync("/");
            await page.DropImageFile("body", width, height);
            // Waits for both a JPEG data URL and a decoded image wider than 1 pixel.
            await page.Until($"jQuery('{TileImg}').attr('src').startsWith('data:image/jpeg') && jQuery('{TileImg}')[0].naturalWidth > 1");
            Assert.Equal(new[] { webWidth, webHeight }, await page.Js<int[]>($"[jQuery('{TileImg}')[0].naturalWidth, jQuery('{TileImg}')[0].naturalHeight]"));
            // A file drop is pinged with Data "file" instead of a URL.
            Assert.Contains(_site.Pings("SelectCustomTile"), p => (string)p["Data"] == "file");
        }

        [Fact]
        public async Task ADroppedImageLinkIsCopiedThroughTheServer()
        {
            var page = await _site.OpenAsync("/");
            // The observer records every text #CreateTile takes, catching the short-lived "copying
            // image..." label that is gone before the checks run.
            await page.Js<object>("window.faces = []; new MutationObserver(() => faces.push(jQuery('#CreateTile').text()))" +
                ".observe(jQuery('#CreateTile')[0], {subtree: true, childList: true, characterData: true}); null");
            string link = _site.Url + "/wp-content/plugins/lannevan/images/TyleKyle1.png";
            // The link points at an image on the site itself, for the server to copy.
            await page.DropLink("body", link);
            await page.Until($"jQuery('{TileImg}').attr('src').startsWith('data:image/')");
            // The button text returns to next once copying ends.
            await page.Until("jQuery('#CreateTile').text().trim() == 'next'");
            Assert.Contains(await page.Js<string[]>("faces"), f => f.Contains("copying image..."));
            Assert.Contains(_site.Pings("SelectCustomTile"), p => (string)p["Data"] == link);
        }

        [Fact]
        public async Task ABrokenLinkTriesTheDropsOtherImageThenACopy()
        {
            var page = await _site.OpenAsync("/");
            string good = _site.Url + "/wp-content/plugins/lannevan/images/BurnLogo.png";
            // The drop's HTML names a missing picture while its link is good. The tile must still
            // end as a data: image.
            await page.DropLink("body", good, "<img src='" + _site.Url + "/missing/picture.png'>");
            await page.Until($"jQuery('{TileImg}').attr('src').startsWith('data:image/')");

            // A drop with only a missing link ends in the copy error message.
            await page.DropLink("body", _site.Url + "/missing/other.png");
            await page.Until("jQuery('body').text().includes('Unable to make copy of image.')");
        }

        [Fact]
        public async Task NextMakesTheTileImageAndShowsTheSharePanel()
        {
            var page = await _site.OpenAsync("/");
            string sent = null;
            // Records the form body posted to MakeTile.php; sent stays null if no such request is
            // seen.
            page.Request += (s, e) => { if (e.Request.Url.EndsWith("MakeTile.php")) sent = e.Request.PostData?.ToString(); };
            await page.ClickOn(FrontText);
            // The posted lines below keep the leading spaces of "  World" and drop the blank line
            // between the two words.
            await page.Keyboard.TypeAsync("Hello\n\n  World");
            await page.ClickOn("#CreateTile button");
            await page.Until("(jQuery('#TileImg').attr('src') || '').includes('/tiles/') && jQuery('#TileImg')[0].naturalWidth > 0");
            Assert.True(await page.Js<bool>("jQuery('#TileView').is(':visible') && jQuery('#ShareTile').is(':visible')"));

            // '+' becomes a space before unescaping, as form encoding uses it for spaces. A
            // literal plus arrives as %2B and survives, because it is decoded only afterwards.
            var tile = JsonNode.Parse(Uri.UnescapeDataString(sent.Substring("Data=".Length).Replace('+', ' ')));
            Assert.EndsWith("images/templates/bloom.jpg", (string)tile["source"]);
            var block = tile["blocks"][0];
            Assert.Equal(new[] { "LondrinaShadow", "LondrinaSolid" }, new[] { (string)block["frontFont"], (string)block["backFont"] });
            var lines = block["lines"].AsArray();
            Assert.Equal(new[] { "Hello", "  World" }, lines.Select(l => (string)l["content"]));
            // The second line sits lower on the tile than the first, and the first has a measured
            // width.
            Assert.True((int)lines[1]["top"] > (int)lines[0]["top"] && (int)lines[0]["width"] > 0);

            using var http = new HttpClient();
            // The src is a site-relative path, so it is joined to the site URL to fetch the SVG.
            string svg = await http.GetStringAsync(_site.Url + await page.Js<string>("jQuery('#TileImg').attr('src')"));
            Assert.Contains("Hello", svg);
            Assert.NotEmpty(_site.Pings("CreateTile"));
        }

        [Fact]
        public async Task BetaFormSignsUpOnceAndSendsTheMail()
        {
            var page = await _site.OpenAsync("/", betaForm: true);
            Assert.True(await page.Js<bool>("jQuery('div.BetaForm').is(':visible')"));
            // The outbox carries mails from earlier tests, so they are counted before signing up.
            int mails = _site.Outbox().Count;
            await page.ClickOn("div.BetaForm input");
            // The newline submits the address.
            await page.Keyboard.TypeAsync("someone@mail.example\n");
            await page.Until("!jQuery('div.BetaForm').is(':visible')");
            // The address is stored JSON-encoded in localStorage under LanneVan.BetaFormEmail.
            Assert.Equal("someone@mail.example", await page.Js<string>("JSON.parse(localStorage.getItem('LanneVan.BetaFormEmail'))"));
            await Site.Until(() => _site.Outbox().Count > mails, "the sign-up mail");
            var mail = _site.Outbox().Last();
            Assert.Equal(new[] { "admin@mail.example", "someone@mail.example", "Please add me someone@mail.example" },
                new[] { (string)mail["to"], (string)mail["from"], (string)mail["content"] });

            // The reload keeps this context's localStorage, and the form is then not rendered at
            // all.
            await page.ReloadAsync();
            Assert.Equal(0, await page.Js<int>("jQuery('div.BetaForm').length"));
        }

        [Fact]
        public async Task BetaFormWithNoEmailSendsNothing()
        {
            var page = await _site.OpenAsync("/", betaForm: true);
            int mails = _site.Outbox().Count;
            await page.ClickOn("#BetaFormContinueBtn");
            await page.Until("!jQuery('div.BetaForm').is(':visible')");
            // No mail is due here, so there is nothing to wait for; a fixed pause gives any mail
            // time to appear before the count is checked.
            await Task.Delay(500);
            Assert.Equal(mails, _site.Outbox().Count);
        }

        [Fact]
        public async Task AVisitorIsAGuest()
        {
            // Counted first because the ping log keeps earlier tests' pings.
            int pings = _site.Pings("StartGuestSession").Count;
            var page = await _site.OpenAsync("/");
            Assert.StartsWith("GU", await page.Js<string>("LanneVan.PnxUser.UserInstance.UserData.id"));
            await Site.Until(() => _site.Pings("StartGuestSession").Count > pings, "the StartGuestSession ping");
            // A guest has no session id in sessionStorage.
            Assert.Null(await page.Js<string>("sessionStorage.getItem('PnxSessionId')"));
            await page.Js<object>("window.answers = []; LanneVan.PnxSession.StartFbSession((aw, fbd) => answers.push(fbd)); null");
            // With nobody logged into Facebook, StartFbSession answers with null Facebook data.
            await page.Until("answers.length == 1 && answers[0] == null");
        }

        [Fact]
        public async Task AFacebookUserGetsASessionAndTheirStoredRecord()
        {
            // Seeds a purchase record for FB1001 before login, which the stored user record must
            // then carry with count 2.
            Directory.CreateDirectory(Path.Combine(_site.DataDir, "blobs", "db", "purchases"));
            File.WriteAllText(Path.Combine(_site.DataDir, "blobs", "db", "purchases", "FB1001.json"),
                "{\"purchases\":{\"CustomTile\":{\"count\":2,\"date\":0,\"status\":\"Completed\",\"txnId\":\"T1\"}}}");
            // The finally resets the login, so later tests see a guest.
            _site.LogIntoFacebook("1001");
            try
            {
                var page = await _site.OpenAsync("/");
                // The user record is written asynchronously.
                await Site.Until(() => _site.Blob("db/users", "FB1001") != null, "the stored user record");
                var user = _site.Blob("db/users", "FB1001");
                Assert.Equal("FB1001", (string)user["id"]);
                Assert.False(string.IsNullOrEmpty((string)user["name"]));
                Assert.Equal(2, (int)user["purchases"]["CustomTile"]["count"]);
                // Session values are JSON-encoded in sessionStorage, and the session id is the
                // bare Facebook id without the FB prefix.
                Assert.Equal("1001", await page.Js<string>("JSON.parse(sessionStorage.getItem('PnxSessionId'))"));
                Assert.Equal((string)user["name"], await page.Js<string>("JSON.parse(sessionStorage.getItem('PnxSessionData')).name"));
                Assert.NotNull(await page.Js<object>("JSON.parse(sessionStorage.getItem('PnxSessionTime'))"));
                Assert.Contains(_site.Pings("StartFbSession"), p => (string)p["UserId"] == "FB1001");

                // Waiting for the name makes sure the first start has finished, so the second call
                // below finds the session already there.
                await page.Until("LanneVan.PnxUser.UserInstance.UserData.name");  // a second start, already in the session
                await page.Js<object>("window.answers = []; LanneVan.PnxSession.StartFbSession((aw, fbd) => answers.push(fbd.id)); null");
                await page.Until("answers[0] == '1001'");
                Assert.Equal((string)user["name"], await page.Js<string>("LanneVan.PnxUser.UserInstance.UserData.name"));
            }
            finally { _site.LogIntoFacebook(""); }
        }

        [Fact]
        public async Task ErrorMailCarriesTheHtmlizedData()
        {
            var page = await _site.OpenAsync("/");
            int mails = _site.Outbox().Count;
            // The data holds '<' so the test can check it arrives HTML-escaped in the mail body.
            await page.Js<object>("LanneVan.TileMaker.Instance.SendErrorEmail('It broke', {where: 'a < b'}); null");
            await Site.Until(() => _site.Outbox().Count > mails, "the error mail");
            var mail = _site.Outbox().Last();
            Assert.Equal("errors@mailer.example", (string)mail["to"]);
            Assert.Equal("@@Pnx - Error from /wp-content/plugins/lannevan/", (string)mail["subject"]);
            // The message comes first, then CRLF CRLF and two br tags before the data.
            Assert.StartsWith("It broke\r\n\r\n<br><br>", (string)mail["content"]);
            Assert.Contains("a &lt; b", (string)mail["content"]);
        }

        [Fact]
        public async Task UploadedDataImageIsServedFromTheTemplatesTmpFolder()
        {
            var page = await _site.OpenAsync("/");
            // A canvas never drawn on is blank, which gives a small JPEG data URL; the promise
            // returns the upload key together with that URL.
            var upload = await page.EvaluateExpressionAsync<string[]>(@"new Promise(done => {
                const dataUrl = document.createElement('canvas').toDataURL('image/jpeg');
                LanneVan.HyperImg.UploadDataImgAw(new Awaiter.Await(), dataUrl, key => done([key, dataUrl])); })");
            // The key names a .jpg file under tmp/.
            Assert.Matches(@"^tmp/.+\.jpg$", upload[0]);
            using var http = new HttpClient();
            var bytes = await http.GetByteArrayAsync(_site.Url + "/wp-content/plugins/lannevan/images/templates/" + upload[0]);
            // The bytes served must equal the base64 payload after the data URL's comma.
            Assert.Equal(Convert.FromBase64String(upload[1].Split(',')[1]), bytes);
        }
    }
}
