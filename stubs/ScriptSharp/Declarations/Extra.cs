// Stand-in for the Script# compiler/runtime (no registry serves Script#): browser, jQuery and Facebook SDK
// members that the maker's libraries (src/Awaiter, src/Nsb*, src/PnxDollops, src/PnxWidgets) use beyond what
// the rest of src/ calls.
using System;
using System.Html;
using System.Runtime.CompilerServices;

namespace System
{
    public static partial class Math
    {
        public static extern double Random();
    }

    public static partial class Number
    {
        [InlineCode("parseFloat({s})")] public static extern double ParseFloat(string s);
    }
}

namespace System.Serialization
{
    public static partial class Json
    {
        public static extern object Parse(string text);
        public static extern string Stringify(object obj, object replacer, int space);
    }
}

namespace System.Html
{
    public static partial class Window
    {
        public static extern WebStorage LocalStorage { get; }
        public static extern WebStorage SessionStorage { get; }
    }

    [Imported, ScriptName("location")]
    public static partial class Location
    {
        public static extern string Protocol { get; }
        public static extern string Host { get; }
    }

    [Imported, ScriptName("console")]
    public static partial class Console
    {
        public static extern void Log(object message);
        public static extern void Log(object message, object data);
        public static extern void Error(object message);
    }

    /// <summary>localStorage / sessionStorage.</summary>
    [Imported]
    public partial class WebStorage
    {
        public extern string GetItem(string key);
        public extern void SetItem(string key, string value);
        public extern void RemoveItem(string key);
    }

    /// <summary>The browser's own event under a jQuery event.</summary>
    [Imported]
    public partial class DomEvent
    {
        public extern DataTransfer DataTransfer { get; }
    }

    [Imported]
    public partial class DataTransfer
    {
        public extern FileList Files { get; }
        public extern string GetData(string format);
    }

    [Imported]
    public partial class FileList
    {
        public extern int Length { get; }
        public extern object this[int index] { get; }
    }

    [Imported, ScriptName("FileReader")]
    public partial class FileReader
    {
        public extern FileReader();
        public extern object Result { get; }
        /// <summary>
        /// The browser calls onload with a progress event, but an Action takes no argument, so
        /// handlers here cannot see that event and must read Result instead.
        /// </summary>
        public extern Action Onload { get; set; }
        public extern Action Onerror { get; set; }
        public extern void ReadAsDataURL(object file);
    }
}

namespace jQueryApi
{
    public static partial class jQuery
    {
        [InlineCode("jQuery(document)")] public static extern jQueryObject Document { get; }
    }

    public partial class jQueryObject
    {
        public extern int Length { get; }
        [ScriptName("html")] public extern string GetHtml();
        public extern jQueryObject RemoveAttr(string name);
        public extern jQueryObject FadeOut(int duration, Action complete);
    }

    public partial class jQueryEvent
    {
        public extern int PageX { get; }
        public extern int PageY { get; }
        public extern DomEvent OriginalEvent { get; }
        public extern void PreventDefault();
        public extern void StopPropagation();
    }
}

namespace Facebook
{
    /// <summary>The Facebook JS SDK (window.FB).</summary>
    [Imported, ScriptName("FB")]
    public static partial class FB
    {
        [InlineCode("!!window.FB")] public static extern bool IsLoaded { get; }
        /// <summary>
        /// Only the path-and-callback form of FB.api is declared; the Facebook SDK also accepts an
        /// HTTP method and a parameters object before the callback.
        /// </summary>
        public static extern void Api(string path, Action<object> callback);
    }
}
