// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Serialization;
using jQueryApi;
using Awaiter;
using Nsb;
using ThemeChain;

namespace Nsb.Classes
{
	/*  FileBlobBase
			The server's blob and file store (GetBlob.php, PutBlob.php, StoreBlobString.php,
			GetDir.php, DeleteItem.php under ThemeBase.AppUri). A failed request sets
			Result to null and raises "Ajax Load Error".
	*/
	public static class FileBlobBase
	{
		public const string AjaxError = "Ajax Load Error";

		//-- name/value pairs as PHP form fields (objects as JSON text)
		public static object PhpData(Dictionary data) {
			Dictionary ret = new Dictionary();
			foreach (KeyValuePair<string, object> kv in data)
				ret[kv.Key] = kv.Value != null && Type.GetScriptType(kv.Value) == "object" ? Json.Stringify(kv.Value) : kv.Value;
			return ret;
			}

		public static BlobTransfer NewTransfer(Action<BlobTransfer> fn) {
			BlobTransfer bt = new BlobTransfer();
			fn(bt);
			return bt;
			}

		//-- Result = the stored JSON value, or null when none
		public static void GetBlobAw(Await awp, Action<BlobTransfer> fn) {
			AjaxAw(awp, "GetBlob.php", "GET", NewTransfer(fn), true);
			}

		public static void PutBlobAw(Await awp, object data, BlobTransfer bt) {
			AjaxAw(awp, "PutBlob.php", "POST", new Dictionary(
				"partitionKey", bt.partitionKey,
				"rowKey",       bt.rowKey,
				"content",      Json.Stringify(data)
				), false);
			}

		public static void StoreBlobStringAw(Await awp, StoreParams prm) {
			AjaxAw(awp, "StoreBlobString.php", "POST", prm, false);
			}

		//-- Result = DirMap
		public static void GetDirAw(Await awp, string dir, bool imgSizes) {
			AjaxAw(awp, "GetDir.php", "GET", new Dictionary("dir", dir, "imgsizes", imgSizes), true);
			}

		public static void DeleteItemAw(Await awp, string dir, string name) {
			AjaxAw(awp, "DeleteItem.php", "POST", new Dictionary("dir", dir, "name", name), false);
			}

		//- AjaxAw: one request; Done when it answers (the reply goes to Result if asked)
			internal static void AjaxAw(Await awp, string php, string type, object data, bool result) {
				string url = Uri.Join(ThemeBase.AppUri ?? Dirt.AppUrl, php);
				jQuery.Ajax(new jQueryAjaxOptions {
					Url      = type == "GET" ? Uri.Uniqueify(url) : url,
					Type     = type,
					DataType = "json",
					Data     = data,
					Success  = (reply, textStatus, request) => {
						if (result) awp.Result = reply;
						awp.Done();
						},
					Error    = (request, textStatus, error) => {
						awp.Result = null;
						awp.Throw(AjaxError);
						}
					});
				}
		}
}
