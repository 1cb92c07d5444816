// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Html;
using System.Runtime.CompilerServices;
using System.Serialization;

namespace Nsb.Classes
{
	/*  Inform
			Logging to the browser console.
	*/
	public static class Inform
	{
		//-- args = the caller's JS arguments object
		[AlternateSignature] public static extern void Event(object args);
		public static void Event(object args, string msg) {
			Console.Log("Event: " + (msg ?? ""), args);
			}

		public static void Debug(string fmt, params object[] values) {
			Console.Log(String.Format(fmt, values));
			}

		public static void Error(string fmt, params object[] values) {
			Console.Error(String.Format(fmt, values));
			}

		public static void Dump(Dictionary data) {
			Console.Log("Dump:", data);
			}
		}

	public static class Rx
	{
		public static string PrettyJson(object o) {
			return Json.Stringify(o, null, 2);
			}
		}

	public static class Strings
	{
		//-- short form of long strings (data urls) for logs
		public static string Shorten(string s) {
			if (s == null || s.Length <= 80) return s;
			return s.Substr(0, 50) + "...(" + s.Length + ")..." + s.Substr(s.Length - 20);
			}
		}

	public static class Transform
	{
		//-- text -> html: escaped, line breaks kept
		public static string Htmlize(string s) {
			return (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")
			                .Replace("\r\n", "\n").Replace("\n", "<br>");
			}
		}

	public static class Formulas
	{
		static int _lastTime;

		//-- a new unique id on each read: time in ms (never repeated here) + 3 random digits
		public static string NewId { get {
			int t = new Date().GetTime();
			if (t <= _lastTime) t = _lastTime + 1;
			_lastTime = t;
			return t + "" + (int)Math.Round(100 + Math.Random() * 899);
			}}
		}
}
