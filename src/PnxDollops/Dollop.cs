// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Html;
using jQueryApi;
using Nsb.Classes;

namespace PnxDollops
{
	/*  Dollop
			A page widget: OuterElement (div.PnxDollop) holding Element (the content).
			The dollop is kept as jQuery data "Dollop" on OuterElement, so it can be
			found again from the page (GetDollop). Page elements may carry options
			as JSON in a data-opts attribute (GetOpts).
	*/
	public class Dollop : DomElement
	{
		const string ClassCss = @"
div.PnxDollop.PnxBanner { position: absolute; z-index: 1000; background: #fff; color: #222;
	border: 1px solid #999; border-radius: 8px; box-shadow: 0 4px 20px rgba(0,0,0,0.35); }
div.PnxDollop button.PnxButton { cursor: pointer; }
div.PnxDollop button.PnxButton[disabled] { cursor: default; }
";
		//-- named click handlers of Buttons (opts.click)
		public static Dictionary<string, jQueryEventHandler> Handlers = new Dictionary<string, jQueryEventHandler>();

		public jQueryObject   OuterElement;
		protected DollopOptions DollopOpts;

		public Dollop Create(Action<DollopOptions> fn) {
			DollopOptions opts = DollopOpts = new DollopOptions();
			fn(opts);
			Css.AddStyleOnce(typeof(Dollop).FullName, ClassCss);
			OuterElement = jQuery.FromHtml("<div/>").AddClass("PnxDollop " + (opts.className ?? ""));
			if (opts.id != null) OuterElement.Attribute("id", opts.id);
			Element = jQuery.FromHtml("<div class='PnxDollopContent'/>").Html(opts.content ?? "").AppendTo(OuterElement);
			OuterElement.Data("Dollop", this);
			Furnish(opts);
			return this;
			}

		//-- what a kind of dollop adds to the one Create built
		protected virtual void Furnish(DollopOptions opts) {
			}

		public Dollop ApnTo(jQueryObject el) {
			OuterElement.AppendTo(el);
			return this;
			}

		//-- into the page (the body if not placed yet), shown unless opts.hide
		public Dollop Display() {
			if (OuterElement.Closest("body").Length == 0) OuterElement.AppendTo(Document.Body);
			if (DollopOpts != null && DollopOpts.hide) OuterElement.Hide();
			else                                       OuterElement.Show();
			return this;
			}

		public void Close() {
			OuterElement.Remove();
			}

		//-- back to its face and working
		public void Enable(string face) {
			Element.Html(face).RemoveAttr("disabled");
			}

		//-- shows faceHtml and stops working; the face it replaces is kept as data "face"
		public void Disable(string faceHtml) {
			if (OuterElement.GetDataValue("face") == null) OuterElement.Data("face", Element.GetHtml());
			Element.Html(faceHtml).Attribute("disabled", "disabled");
			}

		//-- statics -----------------------------------------------------------

		//-- the dollop of an element; one is made (wrapping the element) when it has none
		public static Dollop GetDollop(string selector) {
			return Wrap(jQuery.Select(selector));
			}

		public static WpOptions GetOpts(string selector) {
			return (WpOptions)jQuery.Select(selector).GetDataValue("opts");
			}

		//-- gives every element with options (data-opts) inside el its dollop
		public static void ReScrobble(jQueryObject el) {
			jQueryObject all = el.Find("[data-opts]");
			for (int i = 0; i < all.Length; i++) Wrap(jQuery.FromElement(all[i]));
			}

		static Dollop Wrap(jQueryObject el) {
			Dollop d = (Dollop)el.GetDataValue("Dollop");
			if (d != null) return d;
			d = new Dollop();
			d.OuterElement = d.Element = el;
			el.Data("Dollop", d);
			return d;
			}
		}

	public sealed class DollopOptions
	{
		public string id;
		public string className;
		public string content;     // html
		public bool   hide;
		public int    width;
		public int    height;
		public string click;       // name of the handler in Dollop.Handlers
		public bool   center;
		public string title;
		}

	/*  Banner
			A message box shown over the page.
	*/
	public class Banner : Dollop
	{
		protected override void Furnish(DollopOptions opts) {
			OuterElement.AddClass("PnxBanner");
			}
		}

	/*  Button
			A <button> face; a click runs Dollop.Handlers[opts.click] unless disabled.
	*/
	public class Button : Dollop
	{
		protected override void Furnish(DollopOptions opts) {
			Element.Remove();
			Element = jQuery.FromHtml("<button type='button' class='PnxButton'/>").Html(opts.content ?? "").AppendTo(OuterElement);
			if (opts.width  > 0) Element.CSS("width",  opts.width  + "px");
			if (opts.height > 0) Element.CSS("height", opts.height + "px");
			if (opts.title != null) Element.Attribute("title", opts.title);
			if (opts.center) OuterElement.CSS("text-align", "center");
			Element.Click(e => {
				jQueryEventHandler fn = Handlers[opts.click ?? ""];
				if (fn != null && Element.GetAttribute("disabled") == null) fn(e);
				});
			}
		}
}
