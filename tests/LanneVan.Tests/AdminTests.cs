/*
 * Drives the admin page in a browser through the Site fixture that the "site" collection shares.
 * Each test logs in by typing the password, then checks login, user lookup, status changes and
 * template drag-and-drop two ways: in the page's DOM, and in the files the site writes under its
 * data folder. The helpers only type and click, so every check first waits with Until for the page
 * to react.
 */
using Xunit;

namespace LanneVan.Tests
{
    [Collection("site")]
    public class AdminTests
    {
        readonly Site _site;

        public AdminTests(Site site) { _site = site; }

        async Task<PuppeteerSharp.IPage> LogInAsync(string password = Site.AdminPassword, List<string> errors = null)
        {
            _site.LogIntoFacebook("");
            var page = await _site.OpenAsync("/admin", errors);
            await page.ClickOn("#password");
            await page.Keyboard.TypeAsync(password);
            await page.ClickOn("#Login");
            return page;
        }

        async Task LookUpAsync(PuppeteerSharp.IPage page, string id)
        {
            await page.ClickOn("#FacebookId");
            await page.Keyboard.TypeAsync(id);
            await page.ClickOn("#LookUpUserBtn");
        }

        [Fact]
        public async Task TheRightPasswordOpensTheProtectedArea()
        {
            var errors = new List<string>();
            var page = await LogInAsync(errors: errors);
            await page.Until("jQuery('#Protected').is(':visible') && !jQuery('#LoginArea').is(':visible')");
            Assert.Empty(errors);
            // The password is kept JSON-encoded in sessionStorage. That is why, after the reload,
            // the protected area is expected to show again without typing anything.
            Assert.Equal(Site.AdminPassword, await page.Js<string>("JSON.parse(sessionStorage.getItem('AdminPassword'))"));
            await page.ReloadAsync();
            await page.Until("jQuery('#Protected').is(':visible')");
        }

        [Fact]
        public async Task AWrongPasswordPopsTheMessageAndKeepsTheLogin()
        {
            var page = await LogInAsync("not-the-password");
            await page.Until("jQuery('body').text().includes('password')");
            Assert.True(await page.Js<bool>("jQuery('#LoginArea').is(':visible') && !jQuery('#Protected').is(':visible')"));
        }

        [Fact]
        public async Task LookingUpAUserShowsTheGraphDataOrItsError()
        {
            var page = await LogInAsync();
            // The id is typed with an "FB" prefix, yet the field is expected to read "1001"
            // afterwards. The profile link and picture are expected to use that bare id too.
            await LookUpAsync(page, "FB1001");
            await page.Until("jQuery('#ShowUser span').text() == 'Ada Lovelace' && jQuery('#Dump').text().includes('first_name')");
            Assert.Equal("1001", await page.Js<string>("jQuery('#FacebookId').val()"));
            Assert.Equal("http://www.facebook.com/1001", await page.Js<string>("jQuery('#ShowUser a').attr('href')"));
            Assert.Equal("/graph/1001/picture", await page.Js<string>("jQuery('#ShowUser img').attr('src')"));
            Assert.True(await page.Js<bool>("jQuery('#ChangeUser').is(':visible')"));

            // TypeAsync adds to whatever the field holds, so the field is emptied before the
            // second id is typed.
            await page.Js<object>("jQuery('#FacebookId').val(''); null");
            await LookUpAsync(page, "424242");
            await page.Until("jQuery('#ErrorMsg').text().includes('424242')");
            Assert.False(await page.Js<bool>("jQuery('#ChangeUser').is(':visible')"));
        }

        /// <summary>
        /// Each row gives the menu choice, the purchase item it writes, the expected count and the
        /// expected date in milliseconds. When count is negative, the date is counted from now. For
        /// "2592000" that is 2,592,000,000 ms (30 days) minus 31,557,600,000 ms (365.25 days), so
        /// the expected date is now minus 28,965,600,000 ms.
        /// </summary>
        [Theory]
        [InlineData("Lifetime", "TileSubscription", 1, 1e14)]
        [InlineData("ResetCustomTile", "CustomTile", 0, 0.0)]
        [InlineData("CustomTile", "CustomTile", -1, 0.0)]
        [InlineData("2592000", "TileSubscription", -1, 2592000e3 - 365.25 * 24 * 3600e3)]
        public async Task ChangingStatusWritesThePurchaseAndDumpsIt(string choice, string item, int count, double date)
        {
            var page = await LogInAsync();
            await LookUpAsync(page, "1001");
            await page.Until("jQuery('#ChangeUser').is(':visible')");
            // The old record is deleted first, so the values read below come from this click and
            // not from an earlier test.
            string record = Path.Combine(_site.DataDir, "blobs", "db", "purchases", "FB1001.json");
            if (File.Exists(record)) File.Delete(record);
            await page.SelectAsync("#TileStatusSec", choice);
            await page.ClickOn("#ChangeStatusBtn");
            // The dump showing the item name is the sign that the request has finished, so the
            // record file is read only after this wait.
            await page.Until($"jQuery('#Dump').text().includes('{item}')");
            var purchase = _site.Blob("db/purchases", "FB1001")["purchases"][item];
            Assert.Equal(new[] { count.ToString(), "Completed", "Console" }, new[] { "count", "status", "txnId" }.Select(k => purchase[k].ToString()));
            if (count < 0) date += DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();  // from now
            // The window runs from one minute before the expected date to 1 ms after it. This
            // leaves room for the time between the page's request and this check.
            Assert.InRange((double)purchase["date"], date - 60000, date + 1);
        }

        [Fact]
        public async Task ChangingStatusWithNoUserOrNoneFlashesAndARefusalShowsItsMessage()
        {
            var page = await LogInAsync();
            await page.Until("jQuery('#Protected').is(':visible')");
            // The click goes through script because ClickOn uses ClickAsync, which needs an
            // element that is visible on the page.
            await page.Js<object>("jQuery('#ChangeStatusBtn').click(); null");  // hidden until a user is looked up
            await page.Until("jQuery('#PnxFlash').length > 0");

            await LookUpAsync(page, "1001");
            await page.Until("jQuery('#ChangeUser').is(':visible')");
            // The first flash is removed so that the next wait can only be met by a new one.
            await page.Js<object>("jQuery('#PnxFlash').remove(); null");
            await page.SelectAsync("#TileStatusSec", "none");
            await page.ClickOn("#ChangeStatusBtn");
            await page.Until("jQuery('#PnxFlash').length > 0");

            // The stored password is replaced and the field is emptied, so neither place holds the
            // right password when the next status change is sent.
            await page.Js<object>("sessionStorage.setItem('AdminPassword', JSON.stringify('wrong')); jQuery('#password').val(''); null");
            await page.SelectAsync("#TileStatusSec", "CustomTile");
            await page.ClickOn("#ChangeStatusBtn");
            await page.Until("jQuery('#ErrorMsg').length > 0");
        }

        [Fact]
        public async Task TemplatesAreListedAddedByDropAndTrashed()
        {
            var page = await LogInAsync();
            string dir = Path.Combine(_site.DataDir, "templates");
            // File names are saved before the drop, so that the template the drop adds can be
            // found with Except below.
            var before = Directory.GetFiles(dir).Select(Path.GetFileName).ToList();
            int count = before.Count;
            await page.Until($"jQuery('#Templates img').length == {count}");

            await page.DropImageFile("#DropHere", 40, 30);
            await page.Until($"jQuery('#Templates img').length == {count + 1}");
            string added = Directory.GetFiles(dir).Select(Path.GetFileName).Except(before).Single();
            // The dropped link points at the template's public URL. The check at the end expects
            // this drop to delete the file from the data folder.
            await page.DropLink("#Trashcan", _site.Url + "/wp-content/plugins/lannevan/images/templates/" + added);
            await page.Until($"jQuery('#Templates img').length == {count}");
            Assert.False(File.Exists(Path.Combine(dir, added)));
        }
    }
}
