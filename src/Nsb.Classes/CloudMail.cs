// The maker's own library (no registry has it), written from its callers in src/.
using System;
using jQueryApi;
using Awaiter;

namespace Nsb.Classes
{
	public static class CloudMail
	{
		//-- posts {to, from, subject, content} to url (sendmail.php)
		public static void SendMailAw(Await awp, Dictionary mail, string url) {
			jQuery.Ajax(new jQueryAjaxOptions {
				Url      = url,
				Type     = "POST",
				DataType = "json",
				Data     = mail,
				Success  = (reply, textStatus, request) => awp.Done(),
				Error    = (request, textStatus, error) => awp.Throw(FileBlobBase.AjaxError)
				});
			}
		}
}
