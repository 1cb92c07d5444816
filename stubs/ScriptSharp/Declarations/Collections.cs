// Stand-in for the Script# compiler/runtime (no registry serves Script#): collections (JS arrays and plain objects).
using System.Runtime.CompilerServices;

namespace System.Collections
{
	[Imported]
	public partial interface IEnumerable { IEnumerator GetEnumerator(); }

	[Imported]
	public partial interface IEnumerator
	{
		object Current { get; }
		bool MoveNext();
	}
}

namespace System.Collections.Generic
{
	[Imported]
	public partial interface IEnumerable<T> : IEnumerable { new IEnumerator<T> GetEnumerator(); }

	[Imported]
	public partial interface IEnumerator<T> : IEnumerator { new T Current { get; } }

	[Imported, ScriptName("Array")]
	public partial class List<T> : IEnumerable<T>
	{
		[InlineCode("[]")] public extern List();
		[ScriptName("length")] public extern int Count { get; }
		public extern T this[int index] { get; set; }
		[InlineCode("{this}.push({item})")] public extern void Add(T item);
		[InlineCode("{this}.length = 0")] public extern void Clear();
		public extern IEnumerator<T> GetEnumerator();
		extern IEnumerator IEnumerable.GetEnumerator();
	}

	[Imported, ScriptName("Object")]
	public partial class Dictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		[InlineCode("{}")] public extern Dictionary();
		public extern TValue this[TKey key] { get; set; }
		[InlineCode("{this}[{key}] = {value}")] public extern void Add(TKey key, TValue value);
		/// <summary>
		/// JavaScript's in operator also finds keys a plain object inherits, so
		/// ContainsKey("toString") is true even on an empty dictionary, unlike a .NET Dictionary.
		/// </summary>
		[InlineCode("({key} in {this})")] public extern bool ContainsKey(TKey key);
		public extern IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator();
		extern IEnumerator IEnumerable.GetEnumerator();
	}

	[Imported]
	public partial struct KeyValuePair<TKey, TValue>
	{
		[ScriptName("Key")] public extern TKey Key { get; }
		[ScriptName("Value")] public extern TValue Value { get; }
	}
}
