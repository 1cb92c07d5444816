// The maker's own library (no registry has it), written from its callers in src/.
using System;
using jQueryApi;
using Nsb.Classes;

namespace PnxWidgets
{
	/*  Sizor
			A corner grip that resizes an element by mouse drag, never below minwidth/minheight.
	*/
	public class Sizor
	{
		const string ClassCss = @"
div.PnxSizor { position: absolute; right: 0; bottom: 0; width: 14px; height: 14px; z-index: 5; cursor: se-resize;
	background: linear-gradient(135deg, transparent 50%, rgba(0,0,0,0.45) 50%); }
";
		public int minwidth;
		public int minheight;
		jQueryObject _el;

		public static Sizor AttachTo(jQueryObject el) {
			Css.AddStyleOnce(typeof(Sizor).FullName, ClassCss);
			Sizor sz = new Sizor();
			sz._el = el;
			if (el.GetCSS("position") == "static") el.CSS("position", "relative");
			jQuery.FromHtml("<div class='PnxSizor'/>").AppendTo(el).MouseDown(sz.Grab);
			return sz;
			}

		void Grab(jQueryEvent e) {
			int w = _el.GetWidth();
			int h = _el.GetHeight();
			DomElement.Track(e, (dx, dy) => _el.CSS(new Dictionary(
				"width",  Math.Max(minwidth,  w + dx),
				"height", Math.Max(minheight, h + dy)
				)));
			}
		}
}
