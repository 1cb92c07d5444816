// Stand-in for the Script# compiler (no registry serves Script#): compiles Script#-style C# (src/ + Declarations/) to one JS file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

/// <summary>
/// Compiles every .cs file under the source folder, skipping obj and bin folders, together with the
/// Declarations files beside the binary, and prints each compile error with its location before
/// returning 1. Without errors it prefixes runtime.js to the script that Emitter builds from the
/// source trees and writes the result to the output path. Bad arguments return 2.
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: dotnet run --project stubs/ScriptSharp -- <srcDir> <out.js>");
			return 2;
		}
		if (!Directory.Exists(args[0]))
		{
			Console.Error.WriteLine($"error: source folder '{args[0]}' not found");
			return 2;
		}
		var home = AppContext.BaseDirectory;
		var declDir = Path.Combine(home, "Declarations");
		var options = new CSharpParseOptions(LanguageVersion.Latest);
		SyntaxTree Parse(string path) => CSharpSyntaxTree.ParseText(File.ReadAllText(path), options, path, Encoding.UTF8);
		var declTrees = Directory.GetFiles(declDir, "*.cs").OrderBy(f => f, StringComparer.Ordinal).Select(Parse).ToList();
		var srcTrees = Directory.GetFiles(Path.GetFullPath(args[0]), "*.cs", SearchOption.AllDirectories)
			.Where(f => !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}") && !f.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}"))
			.OrderBy(f => f, StringComparer.Ordinal).Select(Parse).ToList();
		var compilation = CSharpCompilation.Create("ScriptSharpOutput", declTrees.Concat(srcTrees), null,
			new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Disable));
		var errors = compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
		// Declarations are read from the copy beside the binary; errors name the project's own file.
		var declSource = typeof(Program).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false).Cast<AssemblyMetadataAttribute>()
			.FirstOrDefault(a => a.Key == "DeclarationsSource")?.Value;
		string Shown(string path) => declSource != null && Directory.Exists(declSource) && path.StartsWith(declDir)
			? Path.Combine(declSource, Path.GetRelativePath(declDir, path)) : path;
		foreach (var d in errors)
		{
			var span = d.Location.GetLineSpan();
			var where = d.Location.IsInSource ? $"{Shown(span.Path)}({span.StartLinePosition.Line + 1},{span.StartLinePosition.Character + 1}): " : "";
			Console.Error.WriteLine($"{where}error {d.Id}: {d.GetMessage()}");
		}
		if (errors.Count > 0) return 1;
		try
		{
			var js = new Emitter(compilation, new HashSet<SyntaxTree>(declTrees)).Emit(srcTrees);
			var output = File.ReadAllText(Path.Combine(home, "runtime.js")) + "\n" + js;
			var dir = Path.GetDirectoryName(Path.GetFullPath(args[1]));
			Directory.CreateDirectory(dir);
			File.WriteAllText(args[1], output);
			return 0;
		}
		catch (CompileError e)
		{
			Console.Error.WriteLine(e.Message);
			return 1;
		}
	}
}

/// <summary>A construct the stand-in compiler does not translate.</summary>
sealed class CompileError : Exception
{
	public CompileError(SyntaxNode node, string message) : base(Where(node) + "error SS0001: " + message) { }

	static string Where(SyntaxNode node)
	{
		if (node == null) return "";
		var span = node.GetLocation().GetLineSpan();
		return $"{span.Path}({span.StartLinePosition.Line + 1},{span.StartLinePosition.Character + 1}): ";
	}
}
