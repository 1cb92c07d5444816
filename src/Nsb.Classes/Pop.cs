// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Html;
using jQueryApi;

namespace Nsb.Classes
{
	/*  Pop
			A box over the page: Configure builds and shows it from PopOptions,
			Element is its content area, Close takes it away.
	*/
	public class Pop
	{
		/// <summary>
		/// Box styles; the glass sits at z-index 1999, just under the box at 2000, and both stay
		/// below the flash.
		/// </summary>
		const string ClassCss = @"
div.PnxPop { position: fixed; z-index: 2000; min-width: 160px; max-width: 80%; padding: 14px 18px;
	background: #fff; color: #222; border: 1px solid #888; border-radius: 8px; box-shadow: 0 4px 18px rgba(0,0,0,0.4); }
div.PnxPopGlass { position: fixed; top: 0; left: 0; right: 0; bottom: 0; z-index: 1999; }
div.PnxPop.PnxPopDrag { cursor: move; }
div.PnxPop div.PnxPopBtns { text-align: center; margin-top: 10px; }
";
		public jQueryObject Element;
		jQueryObject _box;
		jQueryObject _glass;
		/// <summary>
		/// Kept so Close knows whether Configure raised the hider.
		/// </summary>
		PopOptions   _popOpts;

		public Pop Configure(Action<PopOptions> fn) {
			PopOptions o = _popOpts = new PopOptions();
			// Options are read only after fn returns, so fn must set them all.
			fn(o);
			Css.AddStyleOnce(typeof(Pop).FullName, ClassCss);
			if (o.Style != null) Css.AddStyleOnce(o.Style, o.Style);

			// The box is built before any button is added, so buttons come after the content area.
			_box = jQuery.FromHtml("<div class='PnxPop'/>").AddClass(o.Classes ?? "");
			if (o.Glass) _glass = jQuery.FromHtml("<div class='PnxPopGlass'/>").AppendTo(Document.Body).Click(e => Close());
			// Each Hider(true) here is matched by one Hider(false) in Close.
			if (o.Hider) { Cluster.Hider(true); _box.AddClass("AboveHider"); }
			if (o.Css != null) _box.CSS(o.Css);
			Element = jQuery.FromHtml("<div class='PnxPopContent'/>").Html(o.Msg ?? "").AppendTo(_box);

			if (o.Cancel)
				jQuery.FromHtml("<div class='PnxPopBtns'><button type='button'>cancel</button></div>").AppendTo(_box)
				      .Find("button").Click(e => {
					if (o.CancelFn != null) o.CancelFn(e);
					Close();
					});

			// Placed after appending so GetWidth measures the laid-out box: window 1000 wide, box
			// 400 gives left 300; top uses a third of the spare height; Math.Max keeps the
			// top-left corner on screen.
			_box.AppendTo(Document.Body).CSS(new Dictionary(
				"left", Math.Max(0, (jQuery.Window.GetWidth()  - _box.GetWidth())  / 2),
				"top",  Math.Max(0, (jQuery.Window.GetHeight() - _box.GetHeight()) / 3)
				));

			if (o.Draggable) _box.AddClass("PnxPopDrag").MouseDown(e => {
				// The start is read at mousedown; Track's dx, dy are offsets from there.
				int left = _box.GetCSS("left").ParseInt();
				int top  = _box.GetCSS("top").ParseInt();
				DomElement.Track(e, (dx, dy) => _box.CSS(new Dictionary("left", left + dx, "top", top + dy)));
				});
			return this;
			}

		public void Close() {
			// A second Close does nothing once _box is null.
			if (_box == null) return;
			_box.Remove();
			_box = null;
			if (_glass != null) _glass.Remove();
			if (_popOpts.Hider) Cluster.Hider(false);
			}

		//-- a message with an OK button
		public static void Ok(string msg) {
			Pop pop = new Pop().Configure(o => o.Msg = Transform.Htmlize(msg));
			// The OK button is added after Configure, so it sits below the message and takes
			// focus.
			jQuery.FromHtml("<div class='PnxPopBtns'><button type='button'>OK</button></div>").AppendTo(pop._box)
			      .Find("button").Click(e => pop.Close()).Focus();
			}
		}
}
