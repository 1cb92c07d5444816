// The maker's own library (no registry has it), written from its callers in src/.
using System;
using Nsb.Classes;

namespace Nsb
{
	/*  Dirt
			Where this plugin lives on the site. FrontUrl and AppUrl come from the page
			(window.NsbSettings, printed by WordPress); PluginUrl is set by the plugin.
	*/
	public static class Dirt
	{
		internal static readonly NsbSettings Settings = (NsbSettings)(Script.Literal("window.NsbSettings") ?? new NsbSettings());

		public static string FrontUrl = Settings.FrontUrl ?? "/";
		public static string AppUrl   = Settings.AppUrl;

		static string _pluginUrl;
		public static string PluginUrl { get { return _pluginUrl; } set { _pluginUrl = value; } }

		//-- "%PluginUrl%/images/x.png" -> ".../lannevan/images/x.png"
		public static string Pluginify(string s) {
			string url = PluginUrl ?? "";
			if (url.Length > 0 && url.Substr(url.Length - 1) == "/") url = url.Substr(0, url.Length - 1);
			return s.Replace("%PluginUrl%", url);
			}
		}

	/*  Grass
			Other places on the site, from the page settings.
	*/
	public static class Grass
	{
		public static string SiteUrl       = Dirt.Settings.SiteUrl ?? "/";
		public static string PnxDollopsUrl = Dirt.Settings.PnxDollopsUrl;
		public static string PnxGamesUrl   = Dirt.Settings.PnxGamesUrl;
		}

	//-- shape of window.NsbSettings
	public sealed class NsbSettings
	{
		public string FrontUrl;
		public string AppUrl;
		public string SiteUrl;
		public string PnxDollopsUrl;
		public string PnxGamesUrl;
		public string GraphUrl;
		}
}
