// Stand-in for the Script# compiler (no registry serves Script#): walks the checked C# and writes JavaScript.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;

/// <summary>
/// Turns the checked C# of src/ into one JavaScript text. It collects the types that are not
/// imported and orders them so that bases and containers come first. It writes each as a class, or
/// an enum as an object literal. It then runs static initializers in an order worked out from what
/// each one reads. Script# output built types from constructor functions and prototypes, but this
/// writes class/extends, let and const, arrow functions, template literals, for...of, ?. and ??, so
/// the result needs a browser with those features. A C# form it cannot handle stops the run with a
/// CompileError on that node.
/// </summary>
sealed class Emitter
{
	static readonly HashSet<string> Reserved = new(("break case catch class const continue debugger default delete do else enum export extends " +
		"false finally for function if import in instanceof new null return super switch this throw true try typeof var void while with yield " +
		"let static implements interface package private protected public await arguments eval undefined NaN Infinity").Split(' '));
	static readonly HashSet<string> StaticForbidden = new() { "name", "length", "prototype", "caller", "arguments" };

	static readonly SymbolEqualityComparer Eq = SymbolEqualityComparer.Default;
	static CompileError Fail(SyntaxNode n, string message) => new(n, message);
	static void CheckStatic(bool isStatic, string name, SyntaxNode n)
	{
		if (isStatic && StaticForbidden.Contains(name)) throw Fail(n, $"static member '{name}' clashes with a JS function property");
	}

	sealed record Init(string Name, ExpressionSyntax Value, ITypeSymbol Type, object Const, bool IsConst);

	readonly CSharpCompilation _comp;
	readonly HashSet<SyntaxTree> _declTrees;
	readonly Dictionary<SyntaxTree, SemanticModel> _models = new();
	readonly Dictionary<ITypeSymbol, bool> _imported = new(Eq);
	readonly HashSet<string> _globals = new() { "ss", "window", "document", "jQuery", "parseInt", "Object", "Array", "Error", "Math", "JSON", "Date", "Number", "String", "Element" };
	readonly Stack<string> _catchVars = new();
	List<INamedTypeSymbol> _types;
	StringBuilder _sb = new();
	int _indent, _tmp;
	string _cond;

	public Emitter(CSharpCompilation comp, HashSet<SyntaxTree> declTrees) { _comp = comp; _declTrees = declTrees; }

	public string Emit(List<SyntaxTree> trees)
	{
		_types = new List<INamedTypeSymbol>();
		foreach (var tree in trees)
			foreach (var node in tree.GetRoot().DescendantNodes().Where(n => n is BaseTypeDeclarationSyntax || n is DelegateDeclarationSyntax))
				if (Model(node).GetDeclaredSymbol(node) is INamedTypeSymbol t && !IsImported(t) && !_types.Contains(t, Eq))
					_types.Add(t);
		foreach (var t in _types)
			_globals.Add(t.ContainingNamespace.IsGlobalNamespace ? t.Name : t.ContainingNamespace.ToDisplayString().Split('.')[0]);

		var ordered = new List<INamedTypeSymbol>();
		var seen = new HashSet<INamedTypeSymbol>(Eq);
		void Visit(INamedTypeSymbol t)
		{
			if (t == null || !_types.Contains(t.OriginalDefinition, Eq) || !seen.Add(t.OriginalDefinition)) return;
			Visit(t.BaseType);
			Visit(t.ContainingType);
			ordered.Add(t.OriginalDefinition);
		}
		_types.ForEach(Visit);

		foreach (var ns in ordered.Where(t => !t.ContainingNamespace.IsGlobalNamespace).Select(t => t.ContainingNamespace.ToDisplayString()).Distinct())
			Line($"ss.ns({Str(ns)});");
		var statics = new Dictionary<INamedTypeSymbol, List<object>>(Eq);
		foreach (var t in ordered)
		{
			if (t.IsRecord) throw Fail(t.DeclaringSyntaxReferences[0].GetSyntax(), "records are not supported");
			if (t.TypeKind == TypeKind.Enum) EmitEnum(t);
			else if (t.TypeKind == TypeKind.Class || t.TypeKind == TypeKind.Struct) statics[t] = EmitClass(t);
		}

		var order = new List<INamedTypeSymbol>();
		seen.Clear();
		void VisitStatic(INamedTypeSymbol t)
		{
			if (!seen.Add(t)) return;
			foreach (var d in StaticDeps(t, statics.GetValueOrDefault(t))) if (statics.ContainsKey(d)) VisitStatic(d);
			order.Add(t);
		}
		foreach (var t in ordered.Where(statics.ContainsKey)) VisitStatic(t);
		foreach (var t in order)
			foreach (var item in statics[t])
			{
				if (item is Init i) Line($"{TypeRef(t)}.{i.Name} = {InitValue(i)};");
				else
				{
					var c = (ConstructorDeclarationSyntax)item;
					Line("(() => {");
					Body(c.Body, c.ExpressionBody, true);
					Line("})();");
				}
			}
		return _sb.ToString();
	}


	void EmitEnum(INamedTypeSymbol t)
	{
		var values = t.GetMembers().OfType<IFieldSymbol>().Where(f => f.IsConst).Select(f => $"{f.Name}: {Literal(f.ConstantValue)}");
		Line($"{Define(t)}{{{string.Join(", ", values)}}};");
	}

	string Define(INamedTypeSymbol t) => (t.ContainingNamespace.IsGlobalNamespace && t.ContainingType == null ? "var " : "") + TypeRef(t) + " = ";

	List<object> EmitClass(INamedTypeSymbol t)
	{
		var members = t.DeclaringSyntaxReferences.Select(r => r.GetSyntax()).OfType<TypeDeclarationSyntax>().SelectMany(d => d.Members).ToList();
		var baseType = t.BaseType != null && t.BaseType.SpecialType != SpecialType.System_Object && t.BaseType.SpecialType != SpecialType.System_ValueType ? t.BaseType : null;
		var statics = new List<object>();
		var inits = new List<Init>();
		ConstructorDeclarationSyntax ctor = null;
		void AddField(ISymbol s, ITypeSymbol type, ExpressionSyntax value, SyntaxNode node)
		{
			CheckStatic(s.IsStatic, s.Name, node);
			var f = s as IFieldSymbol;
			var init = new Init(MemberName(s), value, type, f?.ConstantValue, f?.IsConst == true);
			if (value == null && !init.IsConst && Default(type) == "null") return;  // left undefined, as Script# left it
			if (s.IsStatic || init.IsConst) statics.Insert(statics.Count(x => x is Init), init); else inits.Add(init);
		}
		foreach (var m in members)
		{
			switch (m)
			{
				case BaseFieldDeclarationSyntax f:
					foreach (var v in f.Declaration.Variables)
					{
						var s = Model(v).GetDeclaredSymbol(v);
						AddField(s, (s as IFieldSymbol)?.Type ?? ((IEventSymbol)s).Type, v.Initializer?.Value, v);
					}
					break;
				case PropertyDeclarationSyntax p when IsAuto(p):
					var ps = Model(p).GetDeclaredSymbol(p);
					if (!ps.IsAbstract && !ps.IsExtern) AddField(ps, ps.Type, p.Initializer?.Value, p);
					break;
				case ConstructorDeclarationSyntax c when c.Modifiers.Any(SyntaxKind.StaticKeyword):
					statics.Add(c);
					break;
				case ConstructorDeclarationSyntax c when c.Body != null || c.ExpressionBody != null:
					if (ctor != null) throw Fail(c, "only one implemented constructor per class (mark others [AlternateSignature] extern)");
					ctor = c;
					break;
				case OperatorDeclarationSyntax or ConversionOperatorDeclarationSyntax or DestructorDeclarationSyntax or EventDeclarationSyntax:
					throw Fail(m, $"{m.Kind()} is not supported");
				case IndexerDeclarationSyntax ix when ix.AccessorList?.Accessors.Any(a => a.Body != null || a.ExpressionBody != null) == true || ix.ExpressionBody != null:
					throw Fail(m, "indexers with bodies are not supported (declare them extern: indexers compile to brackets)");
			}
		}

		var name = (_globals.Contains(t.Name) && !t.ContainingNamespace.IsGlobalNamespace) || Reserved.Contains(t.Name) ? "$" + t.Name : t.Name;
		// Writes a native class with extends, where Script# output made a constructor function,
		// filled its prototype and registered the type with its runtime. Members here become class
		// methods and get/set accessors, not prototype entries.
		Line($"{Define(t)}class {name}{(baseType != null ? " extends " + TypeRef(baseType) : "")} {{");
		_indent++;
		if (ctor != null || inits.Count > 0)
		{
			Line($"constructor({(ctor != null ? Params(ctor.ParameterList) : "")}) {{");
			_indent++;
			var ci = ctor?.Initializer;
			if (ci != null && ci.ThisOrBaseKeyword.IsKind(SyntaxKind.ThisKeyword)) throw Fail(ci, "constructor chaining with this(...) is not supported");
			if (baseType != null)
			{
				var op = ci == null ? null : Model(ci).GetOperation(ci);
				op = (op as IExpressionStatementOperation)?.Operation ?? op;
				Line($"super({(op is IInvocationOperation io ? CallArgs(ArgJs(io.Arguments), IsImported(baseType)) : "")});");
			}
			foreach (var i in inits) Line($"this.{i.Name} = {InitValue(i)};");
			if (ctor != null) Body(ctor.Body, ctor.ExpressionBody, true, false);
			_indent--;
			Line("}");
		}
		var names = new HashSet<string>();
		foreach (var m in members)
		{
			if (m is MethodDeclarationSyntax md && (md.Body != null || md.ExpressionBody != null))
			{
				var ms = Model(md).GetDeclaredSymbol(md);
				if (md.ExplicitInterfaceSpecifier != null) throw Fail(md, "explicit interface implementations are not supported");
				var mName = MemberName(ms);
				if (ms.IsAsync) throw Fail(md, "async methods are not supported");
				CheckStatic(ms.IsStatic, mName, md);
				if (!names.Add((ms.IsStatic ? "static " : "") + mName))
					throw Fail(md, $"'{mName}': only one implemented method per name (mark other overloads [AlternateSignature] extern)");
				Line($"{(ms.IsStatic ? "static " : "")}{mName}({Params(md.ParameterList)}) {{");
				Body(md.Body, md.ExpressionBody, ms.ReturnsVoid);
				Line("}");
			}
			else if (m is PropertyDeclarationSyntax p && !IsAuto(p))
			{
				var ps = Model(p).GetDeclaredSymbol(p);
				if (p.ExplicitInterfaceSpecifier != null) throw Fail(p, "explicit interface implementations are not supported");
				var pre = (ps.IsStatic ? "static " : "") + "{0} " + MemberName(ps);
				CheckStatic(ps.IsStatic, ps.Name, p);
				if (p.ExpressionBody != null)
				{
					Line(string.Format(pre, "get") + "() {");
					Body(null, p.ExpressionBody, false);
					Line("}");
				}
				else foreach (var a in p.AccessorList.Accessors)
				{
					var get = a.IsKind(SyntaxKind.GetAccessorDeclaration);
					Line(string.Format(pre, get ? "get" : "set") + (get ? "() {" : "(value) {"));
					Body(a.Body, a.ExpressionBody, !get);
					Line("}");
				}
			}
		}
		_indent--;
		Line("};");
		return statics;
	}

	static bool IsAuto(PropertyDeclarationSyntax p) =>
		p.ExpressionBody == null && p.AccessorList.Accessors.All(a => a.Body == null && a.ExpressionBody == null);

	string InitValue(Init i)
	{
		try { return i.IsConst ? Literal(i.Const) : i.Value != null ? Expr(i.Value) : Default(i.Type); }
		catch (Exception e) when (e is not CompileError) { throw Fail(i.Value, "cannot translate: " + e.Message); }
	}

	void Body(BlockSyntax block, ArrowExpressionClauseSyntax arrow, bool isVoid, bool indent = true)
	{
		if (indent) _indent++;
		if (block != null) Stmts(block.Statements);
		else if (arrow != null) Line((isVoid ? "" : "return ") + Expr(arrow.Expression) + ";");
		if (indent) _indent--;
	}

	string Params(BaseParameterListSyntax list)
	{
		foreach (var p in list.Parameters)
			if (p.Modifiers.Any(m => m.IsKind(SyntaxKind.RefKeyword) || m.IsKind(SyntaxKind.OutKeyword)))
				throw Fail(p, "ref/out parameters are not supported");
		return string.Join(", ", list.Parameters.Select(p => Local(p.Identifier.Text)));
	}

	/// <summary>Types a type's static initialization reads at load time: base, container, and what its initializers reach.</summary>
	IEnumerable<INamedTypeSymbol> StaticDeps(INamedTypeSymbol t, List<object> items)
	{
		var result = new HashSet<INamedTypeSymbol>(Eq);
		var visited = new HashSet<ISymbol>(Eq);
		void Add(ITypeSymbol x)
		{
			if (x is INamedTypeSymbol n && _types.Contains(n.OriginalDefinition, Eq)) result.Add(n.OriginalDefinition);
		}
		void Scan(SyntaxNode node)
		{
			foreach (var n in node.DescendantNodesAndSelf(c => c is not AnonymousFunctionExpressionSyntax))
			{
				if (n is not (SimpleNameSyntax or BaseObjectCreationExpressionSyntax)) continue;
				var s = Model(n).GetSymbolInfo(n).Symbol;
				if (s is ITypeSymbol ts) { Add(ts); continue; }
				if (s == null || s is ILocalSymbol || s is IParameterSymbol || s is INamespaceSymbol) continue;
				Add(s.ContainingType);
				if ((s is IMethodSymbol || s is IPropertySymbol) && visited.Add(s.OriginalDefinition))
					foreach (var r in s.OriginalDefinition.DeclaringSyntaxReferences) Scan(r.GetSyntax());
			}
		}
		Add(t.BaseType);
		Add(t.ContainingType);
		foreach (var item in items ?? new List<object>())
			if (item is Init { Value: not null } i) Scan(i.Value);
			else if (item is SyntaxNode c) Scan(c);
		result.Remove(t);
		return result;
	}


	void Line(string s) => _sb.Append('\t', _indent).Append(s).Append('\n');

	void Stmts(IEnumerable<StatementSyntax> statements)
	{
		foreach (var s in statements) Stmt(s);
	}

	void Embedded(StatementSyntax s)
	{
		_indent++;
		if (s is BlockSyntax b) Stmts(b.Statements); else Stmt(s);
		_indent--;
	}

	void Stmt(StatementSyntax s)
	{
		try { StmtCore(s); }
		catch (Exception e) when (e is not CompileError) { throw Fail(s, "cannot translate: " + e.Message); }
	}

	void StmtCore(StatementSyntax s)
	{
		switch (s)
		{
			case BlockSyntax b: Line("{"); Embedded(b); Line("}"); break;
			case LocalDeclarationStatementSyntax ld:
				if (ld.UsingKeyword != default) throw Fail(s, "using declarations are not supported");
				// Locals become block-scoped let or const, not the function-scoped var of Script#
				// output, so a closure made inside a loop body captures that iteration's variable.
				Line((ld.IsConst ? "const " : "let ") + Decls(ld.Declaration) + ";");
				break;
			case ExpressionStatementSyntax es: Line(Expr(es.Expression) + ";"); break;
			case IfStatementSyntax i:
				Line($"if ({Expr(i.Condition)}) {{");
				while (true)
				{
					Embedded(i.Statement);
					if (i.Else == null) break;
					if (i.Else.Statement is IfStatementSyntax next) { i = next; Line($"}} else if ({Expr(i.Condition)}) {{"); }
					else { Line("} else {"); Embedded(i.Else.Statement); break; }
				}
				Line("}");
				break;
			case WhileStatementSyntax w: Line($"while ({Expr(w.Condition)}) {{"); Embedded(w.Statement); Line("}"); break;
			case DoStatementSyntax d: Line("do {"); Embedded(d.Statement); Line($"}} while ({Expr(d.Condition)});"); break;
			case ForStatementSyntax f:
				var init = f.Declaration != null ? "let " + Decls(f.Declaration) : string.Join(", ", f.Initializers.Select(Expr));
				Line($"for ({init}; {Expr(f.Condition)}; {string.Join(", ", f.Incrementors.Select(Expr))}) {{"); Embedded(f.Statement); Line("}");
				break;
			case ForEachStatementSyntax fe: ForEach(fe); break;
			case ReturnStatementSyntax r: Line(r.Expression == null ? "return;" : $"return {Expr(r.Expression)};"); break;
			case BreakStatementSyntax: Line("break;"); break;
			case ContinueStatementSyntax: Line("continue;"); break;
			case ThrowStatementSyntax th:
				if (th.Expression == null && _catchVars.Count == 0) throw Fail(s, "throw; outside a catch");
				Line($"throw {(th.Expression != null ? Expr(th.Expression) : _catchVars.Peek())};");
				break;
			case TryStatementSyntax tr:
				if (tr.Catches.Count > 1) throw Fail(tr.Catches[1], "only one catch clause per try is supported");
				Line("try {"); Embedded(tr.Block);
				foreach (var c in tr.Catches)
				{
					if (c.Filter != null) throw Fail(c.Filter, "exception filters are not supported");
					var v = c.Declaration != null && c.Declaration.Identifier.Text != "" ? Local(c.Declaration.Identifier.Text) : "$e";
					Line($"}} catch ({v}) {{");
					_catchVars.Push(v); Embedded(c.Block); _catchVars.Pop();
				}
				if (tr.Finally != null) { Line("} finally {"); Embedded(tr.Finally.Block); }
				Line("}");
				break;
			case SwitchStatementSyntax sw:
				Line($"switch ({Expr(sw.Expression)}) {{");
				_indent++;
				foreach (var sec in sw.Sections)
				{
					foreach (var label in sec.Labels)
						Line(label switch
						{
							CaseSwitchLabelSyntax c => $"case {Expr(c.Value)}:",
							DefaultSwitchLabelSyntax => "default:",
							_ => throw Fail(label, "pattern case labels are not supported")
						});
					_indent++; Stmts(sec.Statements); _indent--;
				}
				_indent--;
				Line("}");
				break;
			case EmptyStatementSyntax:
				break;
			case CheckedStatementSyntax ch: Stmt(ch.Block); break;
			default:
				throw Fail(s, $"statement {s.Kind()} is not supported");
		}
	}

	string Decls(VariableDeclarationSyntax d) =>
		string.Join(", ", d.Variables.Select(v => Local(v.Identifier.Text) + (v.Initializer != null ? " = " + Expr(v.Initializer.Value) : "")));

	void ForEach(ForEachStatementSyntax fe)
	{
		var elem = Model(fe).GetForEachStatementInfo(fe).ElementType;
		var v = Local(fe.Identifier.Text);
		if (elem?.OriginalDefinition is INamedTypeSymbol { Name: "KeyValuePair", Arity: 2 })
		{
			var n = ++_tmp;
			Line($"const $d{n} = {Expr(fe.Expression)};");
			Line($"for (const $k{n} in $d{n}) {{");
			Line($"\tconst {v} = {{Key: $k{n}, Value: $d{n}[$k{n}]}};");
		}
		else Line($"for (const {v} of {Expr(fe.Expression)}) {{");
		Embedded(fe.Statement);
		Line("}");
	}

	string BlockText(BlockSyntax b)
	{
		var saved = _sb;
		_sb = new StringBuilder();
		Embedded(b);
		var inner = _sb.ToString();
		_sb = saved;
		return "{\n" + inner + new string('\t', _indent) + "}";
	}


	string Expr(ExpressionSyntax e)
	{
		if (e == null) return "";
		var model = Model(e);
		if (e is not AnonymousFunctionExpressionSyntax)
		{
			var cv = model.GetConstantValue(e);
			if (cv.HasValue) return Literal(cv.Value);
		}
		switch (e)
		{
			case ParenthesizedExpressionSyntax p: return "(" + Expr(p.Expression) + ")";
			case CastExpressionSyntax c: return Expr(c.Expression);
			case CheckedExpressionSyntax ch: return Expr(ch.Expression);
			case ThisExpressionSyntax: return "this";
			case IdentifierNameSyntax or GenericNameSyntax:
				var sym = Symbol(e);
				if (sym is ILocalSymbol || sym is IParameterSymbol) return Local(sym.Name);
				return MemberRef(e, sym, () => "this");
			case MemberAccessExpressionSyntax ma:
				if (ma.Expression is TypeOfExpressionSyntax to && ma.Name.Identifier.Text == "FullName")
					return Str(FullName(model.GetTypeInfo(to.Type).Type));
				var ms = Symbol(ma);
				return MemberRef(ma, ms, () => ma.Expression is BaseExpressionSyntax ? "super" : Wrap(ma.Expression));
			case MemberBindingExpressionSyntax mb:
				return MemberRef(mb, Symbol(mb), () => _cond);
			case ConditionalAccessExpressionSyntax ca:
				var saved = _cond;
				var recv = Wrap(ca.Expression) + "?";
				_cond = recv;
				var js = Expr(ca.WhenNotNull);
				_cond = saved;
				return js;
			case ElementAccessExpressionSyntax ea:
				return Wrap(ea.Expression) + Index(ea.ArgumentList);
			case ElementBindingExpressionSyntax eb:
				return _cond + "." + Index(eb.ArgumentList);
			case InvocationExpressionSyntax inv: return Invoke(inv);
			case BaseObjectCreationExpressionSyntax oc: return New(oc);
			case ArrayCreationExpressionSyntax ac:
				if (ac.Initializer != null) return Expr(ac.Initializer);
				var rank = ac.Type.RankSpecifiers[0].Sizes;
				if (ac.Type.RankSpecifiers.Count > 1 || rank.Count > 1) throw Fail(e, "multi-dimensional arrays are not supported");
				return $"new Array({Expr(rank[0])}).fill({Default(((IArrayTypeSymbol)model.GetTypeInfo(ac).Type).ElementType)})";
			case ImplicitArrayCreationExpressionSyntax ia: return Expr(ia.Initializer);
			case InitializerExpressionSyntax ie when ie.IsKind(SyntaxKind.ArrayInitializerExpression):
				return "[" + string.Join(", ", ie.Expressions.Select(Expr)) + "]";
			case AssignmentExpressionSyntax a:
				var lt = model.GetTypeInfo(a.Left).Type;
				if (!a.IsKind(SyntaxKind.SimpleAssignmentExpression) && (lt?.TypeKind == TypeKind.Delegate || Symbol(a.Left) is IEventSymbol))
					throw Fail(e, "delegate combination (+=/-=) is not supported");
				if (a.Left is TupleExpressionSyntax || a.Left is DeclarationExpressionSyntax) throw Fail(e, "deconstruction is not supported");
				return Expr(a.Left) + " " + a.OperatorToken.Text + " " + Expr(a.Right);
			case BinaryExpressionSyntax b:
				if (b.IsKind(SyntaxKind.IsExpression) || b.IsKind(SyntaxKind.AsExpression)) throw Fail(e, "'is'/'as' are not supported");
				if (b.IsKind(SyntaxKind.CoalesceExpression)) return Coalesce(b.Left) + " ?? " + Coalesce(b.Right);
				return Expr(b.Left) + " " + b.OperatorToken.Text + " " + Expr(b.Right);
			case PrefixUnaryExpressionSyntax pu:
				var operand = Expr(pu.Operand);
				var opText = pu.OperatorToken.Text;
				return opText + ((opText == "-" || opText == "+") && operand.StartsWith(opText) ? " " : "") + operand;
			case PostfixUnaryExpressionSyntax po:
				if (po.IsKind(SyntaxKind.SuppressNullableWarningExpression)) return Expr(po.Operand);
				return Expr(po.Operand) + po.OperatorToken.Text;
			case ConditionalExpressionSyntax c:
				return $"{Expr(c.Condition)} ? {Expr(c.WhenTrue)} : {Expr(c.WhenFalse)}";
			case ThrowExpressionSyntax t:
				return $"(() => {{ throw {Expr(t.Expression)}; }})()";
			case AnonymousFunctionExpressionSyntax f: return Lambda(f);
			case TypeOfExpressionSyntax tof:
				return model.GetTypeInfo(tof.Type).Type is INamedTypeSymbol nt ? TypeRef(nt) : throw Fail(e, "typeof of this type is not supported");
			case InterpolatedStringExpressionSyntax istr:
				var sb = new StringBuilder("`");
				foreach (var part in istr.Contents)
				{
					if (part is InterpolatedStringTextSyntax text)
						sb.Append(text.TextToken.ValueText.Replace("{{", "{").Replace("}}", "}").Replace("\\", "\\\\").Replace("`", "\\`").Replace("${", "\\${"));
					else if (part is InterpolationSyntax ip)
					{
						if (ip.AlignmentClause != null || ip.FormatClause != null) throw Fail(ip, "interpolation alignment/format is not supported");
						sb.Append("${").Append(Expr(ip.Expression)).Append('}');
					}
				}
				return sb.Append('`').ToString();
			default:
				throw Fail(e, $"expression {e.Kind()} is not supported");
		}
	}

	string Index(BracketedArgumentListSyntax args)
	{
		if (args.Arguments.Count != 1) throw Fail(args, "indexers take one argument");
		return "[" + Expr(args.Arguments[0].Expression) + "]";
	}

	string Coalesce(ExpressionSyntax e)
	{
		var js = Expr(e);
		return e.IsKind(SyntaxKind.LogicalAndExpression) || e.IsKind(SyntaxKind.LogicalOrExpression) ? "(" + js + ")" : js;
	}

	static string WrapObject(string js) => js.StartsWith("{") ? "(" + js + ")" : js;

	string Lambda(AnonymousFunctionExpressionSyntax f)
	{
		if (f.AsyncKeyword != default) throw Fail(f, "async lambdas are not supported");
		var ps = f switch
		{
			SimpleLambdaExpressionSyntax s => "(" + Local(s.Parameter.Identifier.Text) + ")",
			ParenthesizedLambdaExpressionSyntax p => "(" + Params(p.ParameterList) + ")",
			AnonymousMethodExpressionSyntax a => a.ParameterList == null ? "()" : "(" + Params(a.ParameterList) + ")",
			_ => throw Fail(f, "unsupported anonymous function")
		};
		return ps + " => " + (f.Block != null ? BlockText(f.Block) : WrapObject(Expr(f.ExpressionBody)));
	}

	/// <summary>JS for a reference to a type or member; recv yields the receiver's JS for instance members.</summary>
	string MemberRef(SyntaxNode node, ISymbol sym, Func<string> recv)
	{
		switch (sym)
		{
			case INamedTypeSymbol t:
				return TypeRef(t);
			case IMethodSymbol m:
				if (m.ReducedFrom != null || Attr(m, "InlineCode") != null)
					throw Fail(node, $"'{m.Name}' cannot be used as a delegate (extension or inline-code method)");
				if (m.IsStatic) return TypeRef(m.ContainingType) + "." + MemberName(m);
				var r = recv();
				return $"{r}.{MemberName(m)}.bind({r.TrimEnd('?')})";
			case IPropertySymbol p when (Attr(p.GetMethod, "InlineCode") ?? Attr(p, "InlineCode")) is string tpl:
				if (node.Parent is AssignmentExpressionSyntax a && a.Left == node) throw Fail(node, $"'{p.Name}' has inline code and cannot be assigned");
				return Inline(tpl, p.IsStatic ? "" : recv(), new());
			case IFieldSymbol or IPropertySymbol or IEventSymbol:
				return (sym.IsStatic ? TypeRef(sym.ContainingType) : recv()) + "." + MemberName(sym);
			case ILocalSymbol or IParameterSymbol:
				return Local(sym.Name);
			default:
				throw Fail(node, $"cannot translate '{node}' ({sym?.Kind.ToString() ?? "unresolved"})");
		}
	}

	string Invoke(InvocationExpressionSyntax inv)
	{
		var model = Model(inv);
		var m = Target(inv, out var args);
		if (m == null) throw Fail(inv, "cannot resolve the called method");
		// Only the first argument is used; it must be a constant string and is pasted as raw code
		// in parentheses. Script#'s Script.Literal also fills {0}-style placeholders from further
		// arguments, but here any further arguments are ignored.
		if (m.Name == "Literal" && m.ContainingType.Name == "Script" && m.ContainingNamespace.ToDisplayString() == "System")
			return model.GetConstantValue(inv.ArgumentList.Arguments[0].Expression).Value is string lit
				? "(" + lit + ")" : throw Fail(inv, "Script.Literal needs a constant string");
		if (m.MethodKind == MethodKind.DelegateInvoke)
		{
			var target = inv.Expression switch
			{
				MemberAccessExpressionSyntax { Name.Identifier.Text: "Invoke" } ma => Wrap(ma.Expression),
				MemberBindingExpressionSyntax { Name.Identifier.Text: "Invoke" } => _cond + ".",
				_ => Wrap(inv.Expression)
			};
			return target + "(" + CallArgs(args, false) + ")";
		}
		var def = m.ReducedFrom ?? m;
		string recv = null;
		if (m.ReducedFrom != null) args.Insert(0, (def.Parameters[0], Receiver(inv.Expression)));
		else if (!m.IsStatic) recv = Receiver(inv.Expression);
		if (Attr(def, "InlineCode") is string tpl)
		{
			if (recv != null && recv.EndsWith("?")) throw Fail(inv, "?. on an inline-code method is not supported");
			return Inline(tpl, recv ?? (def.IsExtensionMethod && args.Count > 0 ? args[0].Js : ""), args);
		}
		var call = MemberName(def) + "(" + CallArgs(args, IsImported(def.ContainingType)) + ")";
		return (def.IsStatic ? TypeRef(def.ContainingType) : recv) + "." + call;
	}

	// the called method or constructor and its arguments
	IMethodSymbol Target(SyntaxNode node, out List<(IParameterSymbol P, string Js)> args)
	{
		switch (Model(node).GetOperation(node))
		{
			case IInvocationOperation io: args = ArgJs(io.Arguments); return io.TargetMethod;
			case IObjectCreationOperation o: args = ArgJs(o.Arguments); return o.Constructor;
		}
		args = null;
		return null;
	}

	string Receiver(ExpressionSyntax target) => target switch
	{
		MemberAccessExpressionSyntax { Expression: BaseExpressionSyntax } => "super",
		MemberAccessExpressionSyntax ma => Wrap(ma.Expression),
		MemberBindingExpressionSyntax => _cond,
		SimpleNameSyntax => "this",
		_ => throw Fail(target, "unsupported call target")
	};

	string New(BaseObjectCreationExpressionSyntax oc)
	{
		var model = Model(oc);
		var type = model.GetTypeInfo(oc).Type as INamedTypeSymbol;
		if (type?.TypeKind == TypeKind.Delegate) return Expr(oc.ArgumentList.Arguments[0].Expression);
		if (type == null) throw Fail(oc, "cannot resolve the created type");
		var ctor = Target(oc, out var args);
		if (ctor == null) throw Fail(oc, "cannot resolve the constructor");
		var tpl = Attr(ctor, "InlineCode");
		var js = tpl != null ? Inline(tpl, "", args) : "new " + TypeRef(type) + "(" + CallArgs(args, IsImported(type)) + ")";
		var init = oc.Initializer;
		if (init == null || init.Expressions.Count == 0) return js;
		if (init.IsKind(SyntaxKind.ObjectInitializerExpression) && init.Expressions.All(x => x is AssignmentExpressionSyntax { Left: IdentifierNameSyntax }))
		{
			var props = init.Expressions.Cast<AssignmentExpressionSyntax>().Select(a => a.Right is InitializerExpressionSyntax
				? throw Fail(a, "nested initializers are not supported")
				: MemberName(Symbol(a.Left)) + ": " + Expr(a.Right));
			var lit = "{" + string.Join(", ", props) + "}";
			return tpl == "{}" ? lit : $"Object.assign({js}, {lit})";
		}
		var t = "$t" + ++_tmp;
		var parts = new List<string>();
		foreach (var x in init.Expressions)
		{
			if (init.IsKind(SyntaxKind.CollectionInitializerExpression))
			{
				var add = model.GetCollectionInitializerSymbolInfo(x).Symbol as IMethodSymbol ?? throw Fail(x, "cannot resolve Add");
				var items = x is InitializerExpressionSyntax ie ? ie.Expressions.ToList() : new List<ExpressionSyntax> { x };
				var a = add.Parameters.Select((p, i) => (p, i < items.Count ? Expr(items[i]) : null)).ToList();
				parts.Add(Attr(add, "InlineCode") is string at ? Inline(at, t, a) : $"{t}.{MemberName(add)}({CallArgs(a, IsImported(add.ContainingType))})");
			}
			else if (x is AssignmentExpressionSyntax { Left: ImplicitElementAccessSyntax iea } ae)
				parts.Add($"{t}{Index(iea.ArgumentList)} = {Expr(ae.Right)}");
			else if (x is AssignmentExpressionSyntax { Left: IdentifierNameSyntax } pa && pa.Right is not InitializerExpressionSyntax)
				parts.Add($"{t}.{MemberName(Symbol(pa.Left))} = {Expr(pa.Right)}");
			else throw Fail(x, "unsupported initializer element");
		}
		return $"(({t}) => {{ {string.Join("; ", parts)}; return {t}; }})({js})";
	}


	List<(IParameterSymbol P, string Js)> ArgJs(ImmutableArray<IArgumentOperation> args) =>
		args.Where(a => a.Parameter != null).OrderBy(a => a.Parameter.Ordinal).Select(a => (a.Parameter, a.ArgumentKind switch
		{
			ArgumentKind.DefaultValue => null,
			ArgumentKind.ParamArray => "[" + string.Join(", ", (a.Value as IArrayCreationOperation)?.Initializer?.ElementValues.Select(v => OpExpr(v.Syntax))
				?? Enumerable.Empty<string>()) + "]",
			_ => OpExpr(a.Syntax)
		})).ToList();

	string OpExpr(SyntaxNode s) => s is ArgumentSyntax a ? Expr(a.Expression) : Expr((ExpressionSyntax)s);

	string CallArgs(List<(IParameterSymbol P, string Js)> args, bool imported)
	{
		var parts = args.Select(a => a.Js ?? (!imported && a.P.HasExplicitDefaultValue ? Literal(a.P.ExplicitDefaultValue) : "undefined")).ToList();
		if (imported)
			for (var i = args.Count - 1; i >= 0 && args[i].Js == null; i--) parts.RemoveAt(i);
		return string.Join(", ", parts);
	}

	static string Inline(string tpl, string thisJs, List<(IParameterSymbol P, string Js)> args)
	{
		var js = Regex.Replace(tpl, @"\{(\w+)\}", m =>
		{
			var n = m.Groups[1].Value;
			var a = args.FirstOrDefault(x => x.P.Name == n);
			var v = n == "this" ? thisJs : a.P != null ? a.Js ?? "undefined" : null;
			if (v == null) return m.Value;
			var end = m.Index + m.Length;
			var operand = (end < tpl.Length && (tpl[end] == '.' || tpl[end] == '[')) || tpl.Substring(0, m.Index).EndsWith("typeof ");
			return operand && !Atomic(v) ? "(" + v + ")" : v;
		});
		return Atomic(tpl) ? js : "(" + js + ")";
	}

	/// <summary>True when js has no top-level space and no leading unary operator (so it can take a member access).</summary>
	static bool Atomic(string js)
	{
		if (js.Length == 0 || "!-+~".Contains(js[0])) return js.Length == 0;
		var depth = 0;
		char quote = '\0';
		for (var i = 0; i < js.Length; i++)
		{
			var c = js[i];
			if (quote != '\0') { if (c == '\\') i++; else if (c == quote) quote = '\0'; }
			else if (c == '"' || c == '\'' || c == '`') quote = c;
			else if (c == '(' || c == '[' || c == '{') depth++;
			else if (c == ')' || c == ']' || c == '}') depth--;
			else if (c == ' ' && depth == 0) return false;
		}
		return true;
	}

	/// <summary>JS of e, parenthesized unless it is a primary expression.</summary>
	string Wrap(ExpressionSyntax e)
	{
		var js = Expr(e);
		var inner = e;
		while (inner is CastExpressionSyntax c) inner = c.Expression;
		var simple = inner is SimpleNameSyntax or MemberAccessExpressionSyntax or InvocationExpressionSyntax or ElementAccessExpressionSyntax
			or ParenthesizedExpressionSyntax or ThisExpressionSyntax or BaseExpressionSyntax or LiteralExpressionSyntax or BaseObjectCreationExpressionSyntax
			or TypeOfExpressionSyntax or PredefinedTypeSyntax or MemberBindingExpressionSyntax or ElementBindingExpressionSyntax
			or ArrayCreationExpressionSyntax or ImplicitArrayCreationExpressionSyntax or InterpolatedStringExpressionSyntax;
		return simple && js.Length > 0 && !char.IsDigit(js[0]) && js[0] != '-' ? js : "(" + js + ")";
	}


	SemanticModel Model(SyntaxNode n)
	{
		if (!_models.TryGetValue(n.SyntaxTree, out var m)) _models[n.SyntaxTree] = m = _comp.GetSemanticModel(n.SyntaxTree);
		return m;
	}

	ISymbol Symbol(SyntaxNode n)
	{
		var si = Model(n).GetSymbolInfo(n);
		return si.Symbol ?? (si.CandidateSymbols.Length > 0 ? si.CandidateSymbols[0] : null);
	}

	string Local(string name) => Reserved.Contains(name) || _globals.Contains(name) ? "$" + name : name;

	static string Attr(ISymbol s, string name) =>
		s?.OriginalDefinition.GetAttributes().FirstOrDefault(a => a.AttributeClass?.Name == name + "Attribute") is AttributeData a
			? a.ConstructorArguments.FirstOrDefault().Value as string ?? "" : null;

	bool IsImported(ITypeSymbol t)
	{
		if (t == null) return false;
		if (t is not INamedTypeSymbol n) return true;
		n = n.OriginalDefinition;
		if (_imported.TryGetValue(n, out var r)) return r;
		r = Attr(n, "Imported") != null || n.DeclaringSyntaxReferences.Any(x => _declTrees.Contains(x.SyntaxTree)) || IsImported(n.ContainingType);
		for (var b = n; b != null && !r; b = b.BaseType) r = b.Name == "Attribute" && b.ContainingNamespace.ToDisplayString() == "System";
		return _imported[n] = r;
	}

	string TypeRef(INamedTypeSymbol t)
	{
		t = t.OriginalDefinition;
		if (IsImported(t)) return Attr(t, "ScriptName") is string sn && sn != "" ? sn : t.Name;
		return (t.ContainingType != null ? TypeRef(t.ContainingType) + "." : t.ContainingNamespace.IsGlobalNamespace ? "" : t.ContainingNamespace.ToDisplayString() + ".") + t.Name;
	}

	static string FullName(ITypeSymbol t) =>
		(t.ContainingType != null ? FullName(t.ContainingType) : t.ContainingNamespace.IsGlobalNamespace ? "" : t.ContainingNamespace.ToDisplayString()) is var p && p != "" ? p + "." + t.Name : t.Name;

	string MemberName(ISymbol s)
	{
		if (s is IMethodSymbol { ReducedFrom: not null } rm) s = rm.ReducedFrom;
		for (var o = s; o != null; o = o switch { IMethodSymbol m => m.OverriddenMethod, IPropertySymbol p => p.OverriddenProperty, IEventSymbol e => e.OverriddenEvent, _ => null })
			s = o;
		s = s.OriginalDefinition;
		if (Attr(s, "ScriptName") is string sn && sn != "") return sn;
		if (IsImported(s.ContainingType) && Attr(s, "PreserveCase") == null) return char.ToLowerInvariant(s.Name[0]) + s.Name.Substring(1);
		return s.Name;
	}

	static string Default(ITypeSymbol t) => t.SpecialType switch
	{
		SpecialType.System_Boolean => "false",
		SpecialType.System_Char => "\"\\0\"",
		>= SpecialType.System_SByte and <= SpecialType.System_Double => "0",
		_ => t.TypeKind == TypeKind.Enum ? "0" : "null"
	};

	static string Literal(object v) => v switch
	{
		null => "null",
		string s => Str(s),
		char c => Str(c.ToString()),
		bool b => b ? "true" : "false",
		double d => double.IsNaN(d) ? "NaN" : double.IsPositiveInfinity(d) ? "Infinity" : double.IsNegativeInfinity(d) ? "-Infinity" : d.ToString("R", CultureInfo.InvariantCulture),
		float f => Literal((double)f),
		_ => Convert.ToString(v, CultureInfo.InvariantCulture)
	};

	static string Str(string s)
	{
		var sb = new StringBuilder("\"");
		foreach (var c in s)
			sb.Append(c switch
			{
				'"' => "\\\"", '\\' => "\\\\", '\n' => "\\n", '\r' => "\\r", '\t' => "\\t",
				_ => c < ' ' || c == '\u2028' || c == '\u2029' ? $"\\u{(int)c:x4}" : c.ToString()
			});
		return sb.Append('"').ToString();
	}
}
