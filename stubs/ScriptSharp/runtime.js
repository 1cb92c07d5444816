// Stand-in for the Script# runtime (no registry serves Script#): the helpers the compiled code calls.
var ss = {
	// Creates the nested global objects of a namespace ("Nsb.Classes") and returns the innermost.
	ns: function (name) {
		var o = globalThis;
		name.split(".").forEach(function (p) { o = o[p] = o[p] || {}; });
		return o;
	},
	// String.Format: "{0}" placeholders (format/alignment ignored), "{{" and "}}" escapes.
	format: function (fmt, args) {
		return fmt.replace(/\{\{|\}\}|\{(\d+)[^}]*\}/g, function (m, i) {
			if (m === "{{") return "{";
			if (m === "}}") return "}";
			var v = args[+i];
			return v == null ? "" : String(v);
		});
	},
	// Object from alternating names and values.
	dict: function (pairs) {
		var o = {};
		for (var i = 0; i + 1 < pairs.length; i += 2) o[pairs[i]] = pairs[i + 1];
		return o;
	},
	isNullOrEmpty: function (s) { return s == null || s === ""; }
};
