// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Html;
using System.Serialization;

namespace Nsb.Classes
{
	/*  Storage
			The browser's local and session storage; values kept as JSON.
			A key never set reads as null.
	*/
	public static class Storage
	{
		public static object GetLocal(string key)                { return Read(Window.LocalStorage, key); }
		public static void   SetLocal(string key, object value)  { Write(Window.LocalStorage, key, value); }

		public static object GetSession(string key)               { return Read(Window.SessionStorage, key); }
		public static void   SetSession(string key, object value) { Write(Window.SessionStorage, key, value); }
		public static void   RemoveSession(string key)            { Window.SessionStorage.RemoveItem(key); }

		static object Read(WebStorage store, string key) {
			string s = store.GetItem(key);
			if (s == null) return null;
			try { return Json.Parse(s); }
			catch (Exception) { return s; }  // written by someone else, not JSON
			}

		static void Write(WebStorage store, string key, object value) {
			if (value == null) store.RemoveItem(key);
			else               store.SetItem(key, Json.Stringify(value));
			}
		}
}
