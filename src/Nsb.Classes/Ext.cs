// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Runtime.CompilerServices;
using jQueryApi;

namespace Nsb.Classes
{
	/*  Ext
			Extension members on strings, numbers, objects and jQuery.
	*/
	public static class Ext
	{
		//-- JS parseInt: "12px" -> 12, 12.7 -> 12
		[AlternateSignature] public static extern int ParseInt(this double d);
		public static int ParseInt(this string s) {
			return Number.ParseInt(s);
			}

		public static double ParseDouble(this string s) {
			return Number.ParseFloat(s);
			}

		//-- the same value seen as another type (no conversion)
		public static T As<T>(this object o) {
			return (T)o;
			}

		public static string PrettyJson(this object o) {
			return Rx.PrettyJson(o);
			}

		//-- the jQuery object seen as a plugin's wrapper
		public static T Plugin<T>(this jQueryObject jq) {
			return (T)(object)jq;
			}
		}
}
