/*
 * Builds a PayPal Buy Now form from a fixed HTML template and opens a purchase popup. Button fills
 * the template's %name% tokens with IPN and return URLs, the Products value for opts.type, and
 * invoice and user ids read from the top window. It then puts the form in place of the page
 * elements marked by opts.keyClass. BuyWindow opens the site's purchase page in a PopWindow and
 * passes a user id and a new invoice id under the PayPalUserId and PayPalInvoiceId names that
 * Button reads.
 */
namespace LanneVan
{
    using jQueryApi;
    using Nsb;
    using Nsb.Classes;
    using PnxDollops;
    using System;
    using System.Collections.Generic;
    using System.Html;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Encapsulates PayPal-related functionality.
    /// </summary>
    public class PayPal : Trunk
    {
        public static readonly bool Sandbox = IsLive ? false : false;
        public static readonly string SpinnerUrl = Uri.Join(Dirt.PluginUrl, "images/PayPalSpinner.gif");


        #region BUTTONS
        /// <summary>
        /// Button replaces each %name% token and rewrites the sandbox host in the action and image
        /// URLs. The template itself therefore always names the sandbox host.
        /// </summary>
        public const string BuyNowBtn = @"
<form action=""https://www.sandbox.paypal.com/cgi-bin/webscr"" method=""post"">
<input type=""hidden"" name=""cmd"" value=""_s-xclick"">
<input type=""hidden"" name=""%buttonType%"" value=""%encrypted%"">
<input type=""hidden"" name=""invoice"" value=""%invoice%"">
<input type=""hidden"" name=""custom"" value=""%userId%"">
<input type=""hidden"" name=""lc"" value=""US"">
<input type=""hidden"" name=""button_subtype"" value=""services"">
<input type=""hidden"" name=""bn"" value=""PP-BuyNowBF:btn_buynowCC_LG.gif:NonHosted"">
<input type=""hidden"" name=""cancel_return"" value=""%return_url%"">
<input type=""hidden"" name=""notify_url"" value=""%notify_url%"">
<input type=""hidden"" name=""return"" value=""%return_url%"">
<input type=""hidden"" name=""rm"" value=""1"">
<input type=""hidden"" name=""cbt"" value=""Return to MelneBex.com"">
<input type=""hidden"" name=""no_note"" value=""1"">
<input type=""hidden"" name=""no_shipping"" value=""1"">
<input type=""hidden"" name=""image_url"" value=""%image_url%"">
<input type=""image"" src=""https://www.sandbox.paypal.com/en_US/i/btn/btn_buynowCC_LG.gif"" border=""0"" name=""submit"" alt=""PayPal - The safer, easier way to pay online!"">
<img alt="""" border=""0"" src=""https://www.sandbox.paypal.com/en_US/i/scr/pixel.gif"" width=""1"" height=""1"">
</form>
";
        /// <summary>
        /// Holds the most recently built form; each Button call overwrites it.
        /// </summary>
        private static jQueryObject _button;
        #endregion

        #region PRODUCT_IDS

        /// <summary>
        /// Maps an opts.type key to the value Button writes into the encrypted or hosted_button_id
        /// field. It starts empty, so entries are supplied through Products.
        /// </summary>
        private static Dictionary<string, string> _products =
            new Dictionary<string, string>() { };

        public static Dictionary<string, string> Products {
            get { return PayPal._products; }
            set { PayPal._products = value; }
        }
        #endregion

        [PreserveCase, PreserveName]
        public static void Button(WpOptions opts)
        {
            // The work is deferred through DomElement.Defer, so the URLs are built and the target
            // elements are looked up only when the callback runs.
            DomElement.Defer(() =>
            {
                var notifyUrl = Uri.Uniqueify(Uri.Join(Uri.Host, Dirt.AppUrl, "PayPalIPN.php"));
                var retrnUrl = Uri.Uniqueify(Uri.Join(Uri.Host, Dirt.AppUrl, "PayPalDone.php"));

                PayPal._button = jQuery.FromHtml(BuyNowBtn
                    .Replace("%notify_url%", notifyUrl)
                    .Replace("%return_url%", retrnUrl)
                    .Replace("%encrypted%", PayPal.Products[opts.type])
                    .Replace("%invoice%", (string)Script.Literal("top.PayPalInvoiceId"))
                    .Replace("%userId%", (string)Script.Literal("top.PayPalUserId"))
                    .Replace("%image_url%", Uri.Join(Uri.Host, Dirt.PluginUrl, "images/PayPalLogo270x90.gif"))
                    .Replace("%buttonType%", PayPal.Sandbox ? "encrypted" : "hosted_button_id")
                    .Replace("www.sandbox.paypal.com", PayPal.Sandbox ? "www.sandbox.paypal.com" : "www.paypal.com")
                );

                jQuery.Select(Css.TrueClass(opts.keyClass)).ReplaceWith(PayPal._button);
            });
        }

        public static void BuyWindow(Action<bool> fnClose)
        {
            // Merchant Buy URI
            var url = Uri.Join(Grass.SiteUrl, "purchase");


            // Instantiate the Pop Window.
            var winP = new PopWindow();

            // Provide options for Pop Window -- this looks bigger than it is,
            // because we are doing a purchase, thus not giving default options.
            winP.Show(opt =>
            {
                opt.width = 981;
                opt.height = 670;
                opt.url = url;
                opt.coverMsg = "Purchase window active.<br><br>Complete transaciton or close purchase window to continue.";
                opt.coverSpinner = PayPal.SpinnerUrl;
                opt.closeFn = fnClose;
                // These keys match the top.PayPalUserId and top.PayPalInvoiceId globals that
                // Button reads.
                opt.childParams = (Dictionary<string, object>)new Dictionary(
                    "PayPalUserId", PnxUser.UserInstance.UserData.id,
                    "PayPalInvoiceId", Formulas.NewId
                );
            });
        }
    }
}
