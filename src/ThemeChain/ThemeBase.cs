// The maker's own library (no registry has it), written from its callers in src/.
using System;
using Nsb;

namespace ThemeChain
{
	public static class ThemeBase
	{
		//-- base of FileBlobBase's relative paths (the app folder)
		public static string AppUri = Dirt.AppUrl;
		}
}
