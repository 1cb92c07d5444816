/*
 * Shows a one-time sign-up form over a page-wide hider, asking for an email address for update
 * notices. It is skipped if an email is already in local storage or if the "PnxNoBetaForm" flag is
 * set. Continue saves the trimmed address under BetaFormEmailKey, removes the hider, closes the
 * banner and calls SendMail, which reads the address back from storage and mails it through
 * sendmail.php under Dirt.AppUrl.
 */
using System;
using System.Html;
using Awaiter;
using jQueryApi;
using jQueryUi;
using Nsb.Classes;
using PnxDollops;
using Nsb;

namespace LanneVan
{
    public static class BetaForm
    {
        /// <summary>
        /// Local-storage key that holds the address and also serves as the marker that the form was
        /// answered.
        /// </summary>
        public const string BetaFormEmailKey = "LanneVan.BetaFormEmail";
        public const string ClassCss = @"
div.BetaForm {
    position: absolute;
    width: 500px;
    padding: 20px;
}
div.BetaForm p {
    margin: 12px 12px 12px 24px;
    font-style: italic;
}
div.BetaForm img.ImgInline {
    position: relative;
    xtop: 2px;
    width: 20px;
    height: 20px;
    margin: 0 3px 0 0;
    vertical-align: bottom;
}
div.BetaForm img.ImgInline.Bug {
    margin: 0;
}
        ";

        /// <summary>
        /// Contains a %PluginUrl% token; Show passes the markup through Dirt.Pluginify before
        /// displaying it.
        /// </summary>
        public const string FormContent = @"
<img src=""%PluginUrl%/images/TyleKyle1.png"" style=""width:120px;float:right;margin:0 8px 8px 8px;"">
<p class=""FBUserName"" style=""font-size:115%;margin-left:12px;"">&nbsp;</p>
<p style=""font-size:115%;font-weight:bold;"">
Welcome to the pre-release version of MelneBex's premium tile maker.
Please report bugs and send playful suggestions to feedback@mail.example
</p>
<p style='font-size:115%;color:#900;font-weight:normal;font-style:normal;'>
<img src='http://4.bp.blogspot.com/-o4oi-r0MxUQ/UD6D-3TMzmI/AAAAAAAAAfM/BanuFjeQDpI/s1600/no_IE.png' style='width:50px;height:50px;float:left;margin-right:14px'>
There are <img class='ImgInline Bug' src='http://1.bp.blogspot.com/-MDWsmrqRNRY/TvCkrgLSNsI/AAAAAAAAAn8/3qPm4u1vDDg/s1600/lady-bug-md.png'> in the <img class='ImgInline' src='http://upload.wikimedia.org/wikipedia/en/1/10/Internet_Explorer_7_Logo.png'>Internet Explorer version.
Please use <img class='ImgInline' src='http://iconbug.com/data/36/256/c85f411963eadaee684f4031389abfa4.png'>Firefox or <img class='ImgInline' src='http://aux2.iconpedia.net/uploads/42798552780739088.png'>Chrome for now.</p>
<p>If you would like to receive emails when great new features are added or we fix bugs, please enter your email address below.</p>
<p style=""text-align: center;"">
<label>email</label>
<input type=""text"" id=""email"" name=""email"" />
</p>
<p style=""text-align: center;""><button id=""BetaFormContinueBtn"" class=""UrTenNextBtn"">continue</button></p>
<p style=""text-align: center;font-size: 75%;font-style:italic"">Thank you - the MelneBex development team</p>
        ";

        public static void Show()
        {
            // Saving an empty address stores "", which still counts as unanswered, so the form
            // appears again next time.
            if ( ! String.IsNullOrEmpty( (string)Storage.GetLocal(BetaFormEmailKey) ) ) return;
            if ( (bool)Storage.GetLocal("PnxNoBetaForm")) return;

            // The stylesheet is keyed by the type's full name, so repeated calls add it only once.
            Css.AddStyleOnce( typeof(BetaForm).FullName, ClassCss );
            // The hider is turned on here and off only by the continue handler; the banner's
            // AboveHider class keeps it on top.
            Cluster.Hider(true);

			var pp = (Banner)new Banner().Create( opts=> 
			    {
    			    opts.className = "BetaForm AboveHider";
    			    opts.content = Dirt.Pluginify(FormContent);
    			    opts.hide = false;
			    }).Display();

			// Centers the banner horizontally on the window, 100px below the top.
			pp.OuterElement.Plugin<Jewl>().Position(new Dictionary(
					"my", "center top", 
					"at", "top top",
					"of", Window.Self,
					"offset", "0 100px" ));

            var inEl = pp.OuterElement.Find("input");
            pp.OuterElement.Find("#BetaFormContinueBtn").Click(e=> 
                    {
                        var val = inEl.GetValue().Trim();
                        Storage.SetLocal( BetaFormEmailKey, val );
                        Cluster.Hider(false);
                        pp.Close();
                        SendMail();
                    } );

            // Enter in the email field acts like clicking continue.
            inEl.Keydown( e=> { if ( e.Which == 13 ) pp.OuterElement.Find("#BetaFormContinueBtn").Click(); } );
            DomElement.FocusElement(inEl);
        }

        public static void SendMail()
        {
            // A missing address becomes "" and is trimmed; a blank address returns without sending
            // anything.
            string email = ((string)Storage.GetLocal(BetaFormEmailKey) ?? "").Trim();
            if ( String.IsNullOrEmpty(email) ) return;

            var subj = "Beta sign up from " + Dirt.PluginUrl;
            var body = "Please add me " + email;

            CloudMail.SendMailAw( Await.AsyncAw, new Dictionary(
                "to", "admin@mail.example", 
                "from", email, 
                "subject", subj,
                "content", body ),
                Uri.Join( Dirt.AppUrl, "sendmail.php" ) );
        }
    }
}
