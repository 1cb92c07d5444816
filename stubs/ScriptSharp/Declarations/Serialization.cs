// Stand-in for the Script# compiler/runtime (no registry serves Script#): System.Serialization.
using System.Runtime.CompilerServices;

namespace System.Serialization
{
	[Imported, ScriptName("JSON")]
	public static partial class Json
	{
		public static extern string Stringify(object obj);
	}
}
