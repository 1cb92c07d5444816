// The maker's own library (no registry has it), written from its callers in src/.
using System;
using jQueryApi;

namespace PnxWidgets
{
	public static class ColorTable
	{
		//-- colour of the clicked swatch: its title ("rgb(...)", "none", "transparent"), else its background
		public static string GetColorEv(jQueryEvent e) {
			jQueryObject el    = jQuery.FromElement(e.Target);
			// A title on the swatch or its container wins: a swatch titled "none" gives "none",
			// not its background colour.
			string       title = el.Closest(".ClrSwa, span.Transparent").GetAttribute("title") ?? el.GetAttribute("title");
			return String.IsNullOrEmpty(title) ? el.GetCSS("background-color") : title;
			}
		}
}
