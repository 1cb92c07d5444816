/*
 * Runs the PayPal purchase flow in the headless browser against the shared Site fixture. The first
 * test loads /purchase and checks that the placeholder has become one live PayPal form. That
 * form's hidden fields must point back at the plugin's IPN, done and logo URLs. The other two
 * tests open the home page and call LanneVan.PayPal.BuyWindow with a callback that pushes into
 * window.answers. They follow the pop-up through paying, cancelling on the cover or being blocked,
 * and check the answers and the cover message.
 */
using Xunit;

namespace LanneVan.Tests
{
    /// <summary>
    /// The "site" collection shares one Site instance with TileMakerTests, and so one server and
    /// one data folder.
    /// </summary>
    [Collection("site")]
    public class PayPalTests
    {
        readonly Site _site;

        public PayPalTests(Site site) { _site = site; }

        [Fact]
        public async Task PurchasePageReplacesThePlaceholderWithTheBuyNowForm()
        {
            var errors = new List<string>();
            var page = await _site.OpenAsync("/purchase", errors);
            await page.Until("jQuery('form').length == 1");
            // Assert.All passes on an empty list, so the only console errors allowed are failed
            // lookups of outside hosts.
            Assert.All(errors, e => Assert.Contains("ERR_NAME_NOT_RESOLVED", e));  // PayPal's own button images, offline
            Assert.Equal(0, await page.Js<int>("jQuery('.PayPalButton').length"));
            Assert.Equal("https://www.paypal.com/cgi-bin/webscr", await page.Js<string>("jQuery('form').attr('action')"));
            Assert.DoesNotContain("sandbox", await page.Js<string>("jQuery('form')[0].outerHTML"));
            // This arrow function text is spliced into the map call below, so values come back in
            // field-name order: values[0] is hosted_button_id and values[4] is image_url.
            string field = "name => jQuery('form input[name=' + name + ']').val()";
            var values = await page.Js<string[]>($"['hosted_button_id', 'notify_url', 'return', 'cancel_return', 'image_url'].map({field})");
            Assert.Equal(await page.Js<string>("LanneVan.PayPal.Products['CustomTile']"), values[0]);
            Assert.StartsWith(_site.Url + "/wp-content/plugins/lannevan/app/PayPalIPN.php", values[1]);
            Assert.StartsWith(_site.Url + "/wp-content/plugins/lannevan/app/PayPalDone.php", values[2]);
            // Paying and cancelling both return to the same done page.
            Assert.Equal(values[2], values[3]);
            Assert.Equal(_site.Url + "/wp-content/plugins/lannevan/images/PayPalLogo270x90.gif", values[4]);
        }

        [Fact]
        public async Task BuyWindowOpensThePurchasePageAndAnswersOnce()
        {
            var page = await _site.OpenAsync("/");
            var popup = new TaskCompletionSource<PuppeteerSharp.IPage>();
            // TrySetResult keeps the first pop-up if the event fires again, where SetResult would
            // throw.
            page.Popup += (s, e) => popup.TrySetResult(e.PopupPage);
            // The assignment evaluates to features, so the wrapper passes the string on unchanged
            // while keeping a copy in window.features for the size check. The trailing null gives
            // the evaluation a plain result.
            await page.Js<object>(@"window.answers = []; const open = window.open;
                window.open = (url, name, features) => open(url, name, window.features = features);
                LanneVan.PayPal.BuyWindow(paid => answers.push(paid)); null");
            var child = await popup.Task;
            await child.WaitForExpressionAsync("window.jQuery && jQuery('form').length == 1");
            Assert.EndsWith("/purchase", child.Url);
            Assert.Contains("Purchase window active.", await page.Js<string>("jQuery('body').text()"));
            string user = await page.Js<string>("LanneVan.PnxUser.UserInstance.UserData.id");
            Assert.Equal(user, await child.Js<string>("jQuery('form input[name=custom]').val()"));
            Assert.NotEmpty(await child.Js<string>("jQuery('form input[name=invoice]').val()"));
            Assert.Contains("width=981,height=670", await page.Js<string>("features"));

            // PayPal's stand-in never reports a payment: only the test reports one, as the page would
            await child.Js<object>("eval('opener.' + NsbAppDone)(true); null");
            await child.CloseAsync();
            // The pause lets the opener see that the child closed. answers must still hold exactly
            // one true, so closing after the report adds no second answer.
            await Task.Delay(300);
            Assert.Equal(new[] { true }, await page.Js<bool[]>("answers"));
            Assert.DoesNotContain("Purchase window active.", await page.Js<string>("jQuery('body').text()"));
        }

        [Fact]
        public async Task CancellingTheCoverOrABlockedBuyWindowAnswersNotPaid()
        {
            var page = await _site.OpenAsync("/");
            var popup = new TaskCompletionSource<PuppeteerSharp.IPage>();
            page.Popup += (s, e) => popup.TrySetResult(e.PopupPage);
            await page.Js<object>("window.answers = []; LanneVan.PayPal.BuyWindow(paid => answers.push(paid)); null");
            var child = await popup.Task;
            // Cancelling on the cover answers false and closes the pop-up as well.
            await page.ClickOn("div.PnxPop button:contains(cancel)");
            await page.Until("answers.length == 1");
            Assert.Equal(new[] { false }, await page.Js<bool[]>("answers"));
            Assert.True(child.IsClosed);

            // When window.open returns null, BuyWindow answers false with no pop-up and leaves no
            // active-window message behind.
            await page.Js<object>("window.open = () => null; LanneVan.PayPal.BuyWindow(paid => answers.push(paid)); null");  // a blocked pop-up
            await page.Until("answers.length == 2");
            Assert.Equal(new[] { false, false }, await page.Js<bool[]>("answers"));
            Assert.DoesNotContain("Purchase window active.", await page.Js<string>("jQuery('body').text()"));
        }
    }
}
