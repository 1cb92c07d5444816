// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Html;
using Facebook;
using Awaiter;
using Nsb;

namespace Nsb.Classes
{
	/*  FbApi
			Facebook through its JS SDK (window.FB).
	*/
	public static class FbApi
	{
		public const string NoRecord = "Record doesn't exist";

		public static FbDataResult FbData;
		static int _tries;

		//-- false (and retry later) while the SDK is not loaded
		public static bool TryLoaded(Action retry) {
			if (FB.IsLoaded) { _tries = 0; return true; }
			if (++_tries < 150) Window.SetTimeout(retry, 200);
			return false;
			}

		//-- FbData = the user
		public static void GetUserAw(Await awp, string fbid) {
			FB.Api("/" + fbid, reply => {
				FbDataResult fbd = (FbDataResult)reply;
				if (fbd == null || (object)fbd.error != null) { awp.Throw(FileBlobBase.AjaxError); return; }
				FbData = fbd;
				awp.Done();
				});
			}

		//-- Result = the user's data, or the error reply with "Record doesn't exist"
		public static void GetDataAw(Await awp, string fbid) {
			FB.Api("/" + fbid, reply => {
				FbDataResult fbd = (FbDataResult)reply;
				awp.Result = fbd;
				if      (fbd == null)               awp.Throw(FileBlobBase.AjaxError);
				else if ((object)fbd.error != null) awp.Throw(NoRecord);
				else                                awp.Done();
				});
			}

		public static string PictureUrl(string fbid) {
			return Uri.Join(Dirt.Settings.GraphUrl, fbid, "picture");
			}
		}
}
