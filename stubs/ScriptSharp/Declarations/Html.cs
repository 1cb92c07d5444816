// Stand-in for the Script# compiler/runtime (no registry serves Script#): System.Html (the browser DOM).
using System.Runtime.CompilerServices;

namespace System.Html
{
	[Imported, ScriptName("window")]
	public static partial class Window
	{
		/// <summary>
		/// Declares just a few of the window, document and Element members in Script#'s
		/// System.Html.
		/// </summary>
		public static extern WindowInstance Self { get; }
		public static extern int SetTimeout(Action callback, int milliseconds);
		public static extern void ClearTimeout(int timeoutId);
		public static extern int SetInterval(Action callback, int milliseconds);
		public static extern void ClearInterval(int intervalId);
		public static extern WindowInstance Open(string url, string targetName, string features);
	}

	[Imported]
	public partial class WindowInstance
	{
		public extern bool Closed { get; }
		public extern void Close();
	}

	[Imported, ScriptName("document")]
	public static partial class Document
	{
		public static extern Element Body { get; }
	}

	[Imported, ScriptName("Element")]
	public partial class Element
	{
		protected Element() { }
	}
}
