// Stand-in for the Script# compiler/runtime (no registry serves Script#): jQueryApi, mapped onto real jQuery 1.12.
using System;
using System.Html;
using System.Runtime.CompilerServices;

namespace jQueryApi
{
	[Imported, ScriptName("jQuery")]
	public static partial class jQuery
	{
		/// <summary>
		/// Declares only part of jQuery's API, each member extern; InlineCode members compile
		/// straight to jQuery(...) calls.
		/// </summary>
		[InlineCode("jQuery(window)")] public static extern jQueryObject Window { get; }
		[InlineCode("jQuery({selector})")] public static extern jQueryObject Select(string selector);
		[InlineCode("jQuery({selector}, {context})")] public static extern jQueryObject Select(string selector, jQueryObject context);
		[InlineCode("jQuery({html})")] public static extern jQueryObject FromHtml(string html);
		[InlineCode("jQuery({element})")] public static extern jQueryObject FromElement(Element element);
		/// <summary>
		/// jQuery's extend takes any number of source objects after the target, but these overloads
		/// bind only one.
		/// </summary>
		public static extern object Extend(object target, object source);
		public static extern object Extend(bool deep, object target, object source);
		public static extern jQueryXmlHttpRequest Ajax(jQueryAjaxOptions options);
	}

	public delegate void jQueryEventHandler(jQueryEvent e);

	[Imported]
	public partial class jQueryObject
	{
		public extern Element this[int index] { get; }
		public extern jQueryObject AddClass(string className);
		public extern jQueryObject RemoveClass(string className);
		public extern jQueryObject Append(jQueryObject content);
		public extern jQueryObject Append(string html);
		public extern jQueryObject AppendTo(jQueryObject target);
		public extern jQueryObject AppendTo(Element target);
		public extern jQueryObject PrependTo(jQueryObject target);
		public extern jQueryObject InsertBefore(jQueryObject target);
		public extern jQueryObject Before(jQueryObject content);
		public extern jQueryObject ReplaceWith(jQueryObject content);
		[ScriptName("attr")] public extern jQueryObject Attribute(string name, string value);
		[ScriptName("attr")] public extern string GetAttribute(string name);
		[ScriptName("css")] public extern jQueryObject CSS(string name, string value);
		[ScriptName("css")] public extern jQueryObject CSS(Dictionary properties);
		[ScriptName("css")] public extern string GetCSS(string name);
		public extern jQueryObject Data(string key, object value);
		[ScriptName("data")] public extern object GetDataValue(string key);
		[ScriptName("val")] public extern string GetValue();
		[ScriptName("val")] public extern jQueryObject Value(string value);
		public extern jQueryObject Html(string html);
		public extern jQueryObject Text(string text);
		public extern jQueryObject Empty();
		public extern jQueryObject Remove();
		public extern jQueryObject Show();
		public extern jQueryObject Hide();
		public extern jQueryObject Find(string selector);
		public extern jQueryObject Closest(string selector);
		public extern jQueryObject Children();
		public extern jQueryObject Siblings();
		public extern jQueryObject OffsetParent();
		public extern jQueryObject First();
		public extern jQueryObject Last();
		public extern jQueryObject Click();
		public extern jQueryObject Click(jQueryEventHandler handler);
		public extern jQueryObject Bind(string eventName, jQueryEventHandler handler);
		public extern jQueryObject Unbind(string eventName);
		public extern jQueryObject Change();
		public extern jQueryObject Change(jQueryEventHandler handler);
		public extern jQueryObject Keydown(jQueryEventHandler handler);
		public extern jQueryObject Keyup(jQueryEventHandler handler);
		[ScriptName("mousedown")] public extern jQueryObject MouseDown(jQueryEventHandler handler);
		public extern jQueryObject Load(jQueryEventHandler handler);
		public extern jQueryObject Focus();
		public extern jQueryObject Trigger(string eventName);
		[ScriptName("width")] public extern int GetWidth();
		[ScriptName("height")] public extern int GetHeight();
		public extern jQueryPosition Position();
	}

	[Imported]
	public partial class jQueryEvent
	{
		public extern Element Target { get; }
		public extern int Which { get; }
	}

	[Imported]
	public partial class jQueryPosition
	{
		public extern int Top { get; }
		public extern int Left { get; }
	}

	public delegate void AjaxRequestCallback(object data, string textStatus, jQueryXmlHttpRequest request);
	/// <summary>
	/// jQuery passes the error callback's third argument as a string (the HTTP status text, or
	/// empty), not an Exception.
	/// </summary>
	public delegate void AjaxErrorCallback(jQueryXmlHttpRequest request, string textStatus, Exception error);

	[Imported]
	public partial class jQueryAjaxOptions
	{
		[InlineCode("{}")] public extern jQueryAjaxOptions();
		public extern string Url { get; set; }
		public extern string Type { get; set; }
		public extern string DataType { get; set; }
		public extern object Data { get; set; }
		public extern AjaxRequestCallback Success { get; set; }
		public extern AjaxErrorCallback Error { get; set; }
	}

	[Imported]
	public partial class jQueryXmlHttpRequest { }
}
