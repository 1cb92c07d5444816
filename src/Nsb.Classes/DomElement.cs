// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Html;
using jQueryApi;

namespace Nsb.Classes
{
	/*  DomElement
			Something that owns a piece of the page (Element), plus small DOM helpers.
	*/
	public class DomElement
	{
		public jQueryObject Element { get; set; }

		//-- run after the current event is done
		public static void Defer(Action fn) {
			Window.SetTimeout(fn, 0);
			}

		public static void FocusElement(jQueryObject el) {
			Defer(() => el.Focus());
			}

		public static void CancelEvent(jQueryEvent e) {
			e.PreventDefault();
			e.StopPropagation();
			}

		//- Track: mouse drag from a mousedown; move(dx, dy) until the button is let go
			internal static void Track(jQueryEvent e, Action<int, int> move) {
				int x0 = e.PageX;
				int y0 = e.PageY;
				CancelEvent(e);
				jQueryObject doc = jQuery.Document;
				doc.Bind("mousemove.NsbTrack", m => move(m.PageX - x0, m.PageY - y0))
				   .Bind("mouseup.NsbTrack",   m => doc.Unbind(".NsbTrack"));
				}
		}

	/*  Actor
			A DomElement that acts on the page (base of the images).
	*/
	public class Actor : DomElement
	{
		}
}
