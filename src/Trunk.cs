/*
 * Holds app-wide helpers: it sets the plugin URL at class load and provides a covering popup with
 * a spinner, error mail and usage pings. Cover records each popup, and any window passed in, in
 * static lists. CloseCoverWindows closes everything in those lists and empties them, so a single
 * cancel clears every open cover.
 */
using System;
using System.Collections.Generic;
using System.Collections.Async;
using System.Html;
using System.Html.Media.Graphics;
using System.Runtime.CompilerServices;
using System.Serialization;
using jQueryApi;
using Awaiter;
using Nsb;
using Nsb.Classes;
using Nsb.Worm;
using PnxDollops;
using ThemeChain;

namespace LanneVan
{
	public class Trunk : Dollop
	{
		public static string LanneVanUrl = Uri.Join(Dirt.FrontUrl, "wp-content/plugins/lannevan/");
		public static bool IsLive { get { return Dirt.FrontUrl == "/tiles/"; } }

		private static readonly List<WindowInstance> CoverWindows = new List<WindowInstance>();
		private static readonly List<Pop> CoverPops = new List<Pop>();

		[AlternateSignature]
		extern public static void CloseCoverWindows();
		/// <summary>
		/// Skips windows that are already closed, but closes every recorded pop.
		/// </summary>
		public static void CloseCoverWindows(jQueryEvent e)
		{
			foreach (WindowInstance win in CoverWindows)
				if (!win.Closed) win.Close();
			CoverWindows.Clear();
			
			foreach (Pop pop in CoverPops) pop.Close();
			CoverPops.Clear();
		}

		[AlternateSignature]
		extern public static Pop Cover(string msg);
		[AlternateSignature]
		extern public static Pop Cover(string msg, WindowInstance win);
		public static Pop Cover(string msg, WindowInstance win, string spinner)
		{
			spinner = spinner ?? Uri.Join(Grass.PnxGamesUrl, "images/fbloading.gif");
			Pop ret = new Pop();
			if (win != null) CoverWindows.Add(win);
			CoverPops.Add(ret);
			ret.Configure(po =>
			{
				po.Hider = true;
				// Only covers tied to a window get a cancel button, and cancelling closes every
				// tracked cover, not just this one.
				if (win != null)
				{
					po.Cancel = true;
					po.CancelFn = CloseCoverWindows;
				}
				po.Msg = string.Format("<h3>{0}</h3><br><img src='{1}'>", msg, spinner);
				po.Css = new Dictionary("text-align", "center");
			});
			return ret;
		}


		static Trunk()
		{
			Dirt.PluginUrl = LanneVanUrl;
		}

		public void SendErrorEmail(string msg, object data)
		{
			data = data ?? "null data object";
			// Strings are used as they are and anything else becomes JSON. Null data was already
			// replaced by a marker string, and the text goes through Htmlize before it is appended
			// after msg.
			string dataString = Type.GetScriptType(data) == "string" ? (string)data : Json.Stringify(data);
			dataString = msg + "\r\n\r\n<br><br>" + Transform.Htmlize(dataString);
			CloudMail.SendMailAw(Await.AsyncAw, new Dictionary(
				"to", "errors@mailer.example",
				"from", "noreply@mailer.example",
				"subject", "@@Pnx - Error from " + Dirt.PluginUrl,
				"content", dataString
				), Uri.Join(Dirt.AppUrl, "sendmail.php"));
		}

		[AlternateSignature]
		extern public static void Ping(string item);
		/// <summary>
		/// Sends a JSONP POST with the user id (GU1 when there is none), the item, the current time
		/// in milliseconds and msg or an empty string. Both handlers are empty, so the result and
		/// any failure are ignored.
		/// </summary>
		public static void Ping(string item, string msg)
		{
			jQuery.Ajax(new jQueryAjaxOptions
			{
				Url = Uri.App("Ping.php"),
				DataType = "jsonp",
				Data = Nsb.Classes.FileBlobBase.PhpData(new Dictionary(
					"UserId", PnxUser.UserInstance.UserData.id ?? "GU1",
					"Item", item,
					"Utc", new Date().GetTime(),
					"Data", msg ?? ""
					)),
				Type = "POST",
				Success = (e, t, o) => { },
				Error = (o, t, x) => { }
			});
		}

	}
}
