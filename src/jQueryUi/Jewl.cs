// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Runtime.CompilerServices;
using jQueryApi;

namespace jQueryUi
{
	/*  Jewl
			A jQuery object with jQuery UI's methods (the page loads jQuery UI).
	*/
	[Imported]
	public class Jewl : jQueryObject
	{
		//-- jQuery UI .position({my, at, of, offset})
		[ScriptName("position")] public extern Jewl Position(Dictionary options);
		}
}
