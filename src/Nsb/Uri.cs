// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Html;
using Nsb.Classes;

namespace Nsb
{
	/*  Uri
			URL helpers. Join puts exactly one "/" between parts and keeps the last part's
			trailing "/"; a part may be absolute ("http://..."), host-relative or relative.
	*/
	public static class Uri
	{
		public static string Host { get { return Location.Protocol + "//" + Location.Host; } }

		public static string Join(params string[] parts) {
			string ret = null;
			foreach (string part in parts) {
				if (String.IsNullOrEmpty(part)) continue;
				if (ret == null) { ret = part; continue; }
				string p = part;
				while (p.StartsWith("/")) p = p.Substr(1);
				while (ret.Length > 0 && ret.Substr(ret.Length - 1) == "/") ret = ret.Substr(0, ret.Length - 1);
				ret = ret + "/" + p;
				}
			return ret ?? "";
			}

		public static string App(string file) {
			return Join(Dirt.AppUrl, file);
			}

		//-- last path segment (file name), without query or fragment
		public static string End(string url) {
			string[] parts = (url ?? "").Split("#")[0].Split("?")[0].Split("/");
			return parts[parts.Length - 1];
			}

		//-- cache-busting variant of the url
		public static string Uniqueify(string url) {
			return url + (url.IndexOf("?") < 0 ? "?" : "&") + "_nsb=" + Formulas.NewId;
			}
		}
}
