// Stand-in for the Script# compiler/runtime (no registry serves Script#): the corlib (System), mapped to JavaScript.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace System
{
	[Imported]
	public partial class Object
	{
		public Object() { }
		public virtual extern string ToString();
	}

	[Imported] public abstract partial class ValueType { }
	[Imported] public abstract partial class Enum : ValueType { }
	[Imported] public partial struct Void { }
	[Imported] public partial struct Boolean { }
	[Imported] public partial struct Char { }
	[Imported] public partial struct SByte { }
	[Imported] public partial struct Byte { }
	[Imported] public partial struct Int16 { }
	[Imported] public partial struct UInt16 { }
	[Imported] public partial struct UInt32 { }
	[Imported] public partial struct Int64 { }
	[Imported] public partial struct UInt64 { }
	[Imported] public partial struct Single { }
	[Imported] public partial struct Double { }
	[Imported] public partial struct IntPtr { }
	[Imported] public partial struct UIntPtr { }
	[Imported] public partial struct RuntimeTypeHandle { }
	[Imported] public partial struct RuntimeFieldHandle { }
	[Imported] public partial struct RuntimeMethodHandle { }
	[Imported] public partial interface IDisposable { void Dispose(); }
	[Imported] public partial interface IAsyncResult { }
	public delegate void AsyncCallback(IAsyncResult ar);

	[Imported]
	public partial struct Int32
	{
		/// <summary>
		/// parseInt reads leading digits, so "12px" gives 12, and bad input gives NaN, where the
		/// .NET Int32.Parse throws a FormatException.
		/// </summary>
		[InlineCode("parseInt({s})")] public static extern int Parse(string s);
	}

	[Imported]
	public partial struct Nullable<T> where T : struct
	{
		[InlineCode("({this} != null)")] public extern bool HasValue { get; }
		/// <summary>
		/// A Nullable without a value yields null here, where the .NET Nullable&lt;T&gt;.Value
		/// throws an InvalidOperationException.
		/// </summary>
		[InlineCode("{this}")] public extern T Value { get; }
	}

	[Imported]
	public sealed partial class String : IEnumerable<char>
	{
		public extern int Length { get; }
		[InlineCode("ss.format({format}, {args})")] public static extern string Format(string format, params object[] args);
		[InlineCode("ss.isNullOrEmpty({s})")] public static extern bool IsNullOrEmpty(string s);
		public extern string Substr(int startIndex);
		public extern string Substr(int startIndex, int length);
		public extern string[] Split(string separator);
		[InlineCode("{this}.replaceAll({oldText}, {replaceText})")] public extern string Replace(string oldText, string replaceText);
		public extern bool StartsWith(string prefix);
		public extern int IndexOf(string s);
		public extern string Trim();
		public extern string TrimEnd();
		public extern IEnumerator<char> GetEnumerator();
		extern IEnumerator IEnumerable.GetEnumerator();
	}

	[Imported]
	public abstract partial class Array : IEnumerable
	{
		public extern int Length { get; }
		[InlineCode("{this}.includes({item})")] public extern bool Contains(object item);
		extern IEnumerator IEnumerable.GetEnumerator();
	}

	[Imported] public abstract partial class Delegate { }
	[Imported] public abstract partial class MulticastDelegate : Delegate { }

	[Imported]
	public partial class Type
	{
		public extern string FullName { get; }
		[InlineCode("typeof {o}")] public static extern string GetScriptType(object o);
		[InlineCode("{o}[{name}] = {value}")] public static extern void SetField(object o, string name, object value);
	}

	public abstract partial class Attribute { }
	public sealed class ParamArrayAttribute : Attribute { }
	public sealed class AttributeUsageAttribute : Attribute
	{
		/// <summary>
		/// The validOn argument is dropped and there is no ValidOn property, unlike the .NET
		/// AttributeUsageAttribute, which keeps it.
		/// </summary>
		public AttributeUsageAttribute(AttributeTargets validOn) { }
		public bool AllowMultiple { get; set; }
		public bool Inherited { get; set; }
	}
	public enum AttributeTargets
	{
		Assembly = 1, Module = 2, Class = 4, Struct = 8, Enum = 16, Constructor = 32, Method = 64, Property = 128,
		Field = 256, Event = 512, Interface = 1024, Parameter = 2048, Delegate = 4096, ReturnValue = 8192,
		GenericParameter = 16384, All = 32767
	}

	public delegate void Action();
	public delegate void Action<T>(T arg);
	public delegate void Action<T1, T2>(T1 arg1, T2 arg2);
	public delegate void Action<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
	public delegate void Action<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
	public delegate TResult Func<TResult>();
	public delegate TResult Func<T, TResult>(T arg);
	public delegate TResult Func<T1, T2, TResult>(T1 arg1, T2 arg2);
	public delegate TResult Func<T1, T2, T3, TResult>(T1 arg1, T2 arg2, T3 arg3);
	public delegate TResult Func<T1, T2, T3, T4, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

	[Imported, ScriptName("Error")]
	public partial class Exception
	{
		public extern Exception();
		public extern Exception(string message);
		public extern string Message { get; }
	}

	[Imported]
	public static partial class Script
	{
		public static extern object Literal(string script);
	}

	[Imported]
	public static partial class Math
	{
		public static extern double Round(double d);
		public static extern double Max(double a, double b);
	}

	[Imported]
	public static partial class Number
	{
		[InlineCode("parseInt({s})")] public static extern int ParseInt(string s);
	}

	[Imported]
	public static partial class Arguments
	{
		[InlineCode("arguments.length")] public static extern int Length { get; }
	}

	[Imported]
	public partial class Date
	{
		public extern Date();
		[InlineCode("new Date()")] public static extern Date Now { get; }
		public extern int GetTime();
	}

	[Imported, ScriptName("Object")]
	public partial class Dictionary : Dictionary<string, object>
	{
		[InlineCode("ss.dict({nameValuePairs})")] public extern Dictionary(params object[] nameValuePairs);
	}
}

namespace System.Reflection
{
	public sealed class DefaultMemberAttribute : Attribute { public DefaultMemberAttribute(string memberName) { } }
}
