// The maker's own library (no registry has it), written from its callers in src/.
using System;

namespace Nsb.Classes
{
	/*  NColor
			A colour: parses css colours ("rgb()", "rgba()", "#rgb", "#rrggbb", "transparent")
			and writes them for css and for the PHP tile renderer.
	*/
	public class NColor
	{
		const string HexDigits = "0123456789abcdef";

		public int    R;
		public int    G;
		public int    B;
		public double Alpha = 1;

		public NColor Parse(string css) {
			string s = (css ?? "").Trim().Replace(" ", "");
			R = G = B = 0; Alpha = 1;
			if (s == "transparent" || s == "") { Alpha = 0; return this; }
			if (s.StartsWith("#")) {
				string h = s.Substr(1);
				if (h.Length == 3) h = h.Substr(0, 1) + h.Substr(0, 1) + h.Substr(1, 1) + h.Substr(1, 1) + h.Substr(2, 1) + h.Substr(2, 1);
				R = Number.ParseInt("0x" + h.Substr(0, 2));
				G = Number.ParseInt("0x" + h.Substr(2, 2));
				B = Number.ParseInt("0x" + h.Substr(4, 2));
				return this;
				}
			int i = s.IndexOf("(");
			if (i < 0) return this;
			string[] v = s.Substr(i + 1).Replace(")", "").Split(",");
			R = Number.ParseInt(v[0]);
			G = Number.ParseInt(v[1]);
			B = Number.ParseInt(v[2]);
			if (v.Length > 3) Alpha = Number.ParseFloat(v[3]);
			return this;
			}

		public NColor A(double alpha) {
			Alpha = alpha;
			return this;
			}

		public string ToRgba() {
			return "rgba(" + R + "," + G + "," + B + "," + Alpha + ")";
			}

		//-- for the PHP renderer: "#rrggbb" and, with alpha, "rgba(r,g,b,a)"
		public string ToPhp() {
			return "#" + Hex(R) + Hex(G) + Hex(B);
			}

		public string ToPhpa() {
			return ToRgba();
			}

		static string Hex(int n) {
			return HexDigits.Substr((n - n % 16) / 16, 1) + HexDigits.Substr(n % 16, 1);
			}
		}
}
