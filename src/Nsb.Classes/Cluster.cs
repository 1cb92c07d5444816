// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Html;
using jQueryApi;

namespace Nsb.Classes
{
	/*  Cluster
			Page-wide effects: the hider (a cover over the page; elements with class
			"AboveHider" show above it) and a short flash.
	*/
	public static class Cluster
	{
		const string ClassCss = @"
div.PnxHider { position: fixed; top: 0; left: 0; right: 0; bottom: 0; z-index: 1500; background: rgba(0,0,0,0.45); }
.AboveHider { z-index: 1600 !important; }
div#PnxFlash { position: fixed; top: 0; left: 0; right: 0; bottom: 0; z-index: 3000; background: #fff; opacity: 0.8; pointer-events: none; }
";
		static jQueryObject _hider;
		static int          _hiders;

		//-- each Hider(true) is undone by one Hider(false)
		public static void Hider(bool show) {
			Css.AddStyleOnce(typeof(Cluster).FullName, ClassCss);
			if (show) _hiders++;
			else if (_hiders > 0) _hiders--;
			if (_hider == null) _hider = jQuery.FromHtml("<div class='PnxHider'/>").Hide().AppendTo(Document.Body);
			if (_hiders > 0) _hider.Show();
			else             _hider.Hide();
			}

		//-- "can't do that": the window blinks
		public static void FlashWindow() {
			Css.AddStyleOnce(typeof(Cluster).FullName, ClassCss);
			jQuery.Select("#PnxFlash").Remove();
			jQueryObject flash = jQuery.FromHtml("<div id='PnxFlash'/>").AppendTo(Document.Body);
			flash.FadeOut(350, () => flash.Remove());
			}
		}
}
