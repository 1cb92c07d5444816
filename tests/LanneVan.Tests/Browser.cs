using PuppeteerSharp;

namespace LanneVan.Tests
{
    /// <summary>
    /// What a test does in a page: find elements with jQuery selectors, read values, drop files and links.
    /// </summary>
    public static class Browser
    {
        public static Task<T> Js<T>(this IPage page, string script) => page.EvaluateExpressionAsync<T>(script);

        public static async Task<IElementHandle> Jq(this IPage page, string selector)
        {
            // Selection goes through jQuery, so selectors may use :contains, :eq, :first and
            // :last. When nothing matches, the result is not an element handle, so the cast gives
            // null and this throws.
            var handle = await page.EvaluateExpressionHandleAsync($"jQuery({Quote(selector)})[0]") as IElementHandle;
            return handle ?? throw new Exception("no element " + selector);
        }

        public static async Task ClickOn(this IPage page, string selector) => await (await page.Jq(selector)).ClickAsync();

        /// <summary>Waits until the script's value is true in the page.</summary>
        public static Task Until(this IPage page, string script) =>
            page.WaitForExpressionAsync(script, new WaitForFunctionOptions { Timeout = 10000 });

        /// <summary>Drops on the element an image file of the given size drawn in the page.</summary>
        public static Task DropImageFile(this IPage page, string selector, int width, int height) =>
            page.EvaluateExpressionAsync($@"(async () => {{
                const c = document.createElement('canvas'); c.width = {width}; c.height = {height};
                const g = c.getContext('2d'); g.fillStyle = '#c33'; g.fillRect(0, 0, {width}, {height});
                const blob = await new Promise(r => c.toBlob(r, 'image/png'));
                const dt = new DataTransfer(); dt.items.add(new File([blob], 'picture.png', {{type: 'image/png'}}));
                jQuery({Quote(selector)})[0].dispatchEvent(new DragEvent('drop', {{dataTransfer: dt, bubbles: true, cancelable: true}}));
            }})()");

        /// <summary>Drops on the element what a browser drags from another page: a link and maybe its html.</summary>
        public static Task DropLink(this IPage page, string selector, string uri, string html = null) =>
            page.EvaluateExpressionAsync($@"(() => {{
                const dt = new DataTransfer(); dt.setData('text/uri-list', {Quote(uri)});
                if ({Quote(html ?? "")}) dt.setData('text/html', {Quote(html ?? "")});
                jQuery({Quote(selector)})[0].dispatchEvent(new DragEvent('drop', {{dataTransfer: dt, bubbles: true, cancelable: true}}));
            }})()");

        /// <summary>
        /// A JSON string is also a valid JavaScript string literal, so any text, quotes included,
        /// can be put into the scripts above as is.
        /// </summary>
        public static string Quote(string s) => System.Text.Json.JsonSerializer.Serialize(s);
    }
}
