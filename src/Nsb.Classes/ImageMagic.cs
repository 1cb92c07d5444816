// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Collections.Generic;
using jQueryApi;
using Awaiter;
using Nsb;

namespace Nsb.Classes
{
	/*  ImageMagic
			Images as data urls: copied on the server (DataUrl.php), read from dropped
			files, and stored back through FileBlobBase.
	*/
	public static class ImageMagic
	{
		//-- Result = data url of the image at src; aw["src"] = src
		public static void GetDataUrlAw(Await awp, string src) {
			awp["src"] = src;
			jQuery.Ajax(new jQueryAjaxOptions {
				Url      = Uri.App("DataUrl.php"),
				DataType = "json",
				Data     = new Dictionary("src", src),
				Success  = (reply, textStatus, request) => {
					DataUrlResult dr = (DataUrlResult)reply;
					if (dr != null && dr.result) { awp.Result = dr.dataUrl; awp.Done(); }
					else                          { awp.Result = null;       awp.Throw(FileBlobBase.AjaxError); }
					},
				Error    = (request, textStatus, error) => {
					awp.Result = null;
					awp.Throw(FileBlobBase.AjaxError);
					}
				});
			}

		//-- Result = the dropped image as a data url (a local file, or a url copied on the server)
		public static void DropImgDataizeAw(Await awp, DropResult dr) {
			if (dr.files != null && dr.files.Count > 0) {
				List<LocalFile> first = new List<LocalFile>();
				first.Add(dr.files[0]);
				new DropFileManager().ReadLocalFilesAw(awp, first, (LocalFile file, string dataUrl) => awp.Result = dataUrl);
				}
			else if (dr.url != null && dr.url.StartsWith("data:image")) {
				awp.Result = dr.url;
				awp.Done();
				}
			else if (dr.url != null) GetDataUrlAw(awp, dr.url);
			else {
				awp.Result = null;
				awp.Throw(FileBlobBase.AjaxError);
				}
			}

		//-- stores the previous step's data url (Result) at url, e.g. "../images/templates/<id>.jpg"
		public static void UploadDataImgAw(Await awp, string url) {
			string dataUrl = (string)awp.Result;
			StoreParams prm = new StoreParams();
			prm.rowKey       = Uri.End(url);
			prm.partitionKey = url.Substr(0, url.Length - prm.rowKey.Length - 1);
			prm.content64    = (dataUrl ?? "").Split(",")[1];
			FileBlobBase.StoreBlobStringAw(awp, prm);
			}
		}

	//-- DataUrl.php reply
	public sealed class DataUrlResult
	{
		public bool   result;
		public string dataUrl;
		public string msg;
		}
}
