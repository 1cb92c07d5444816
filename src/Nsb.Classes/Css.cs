// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Collections.Generic;
using jQueryApi;

namespace Nsb.Classes
{
	public static class Css
	{
		static readonly Dictionary<string, bool> _added = new Dictionary<string, bool>();

		//-- adds a style sheet to the page, once per key
		public static void AddStyleOnce(string key, string css) {
			if (_added[key]) return;
			_added[key] = true;
			jQuery.FromHtml("<style type='text/css'/>").Text(css).AppendTo(jQuery.Select("head"));
			}

		//-- selector of the elements carrying a class
		public static string TrueClass(string cls) {
			return "." + cls;
			}
		}
}
