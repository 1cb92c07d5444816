// Stand-in for the Script# compiler/runtime (no registry serves Script#): attributes the compiler reads.
namespace System.Runtime.CompilerServices
{
	public sealed class ImportedAttribute : Attribute { }

	public sealed class ScriptNameAttribute : Attribute { public ScriptNameAttribute(string name) { } }

	public sealed class InlineCodeAttribute : Attribute { public InlineCodeAttribute(string code) { } }

	public sealed class AlternateSignatureAttribute : Attribute { }

	public sealed class PreserveCaseAttribute : Attribute { }
	public sealed class PreserveNameAttribute : Attribute { }

	public sealed class ExtensionAttribute : Attribute { }
}
