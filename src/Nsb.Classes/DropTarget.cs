// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Html;
using jQueryApi;
using Awaiter;

namespace Nsb.Classes
{
	/*  DropTarget
			Listens for things dropped on an element (files, images, links, text)
			and hands them over as a DropResult.
	*/
	public static class DropTarget
	{
		//-- DropResult fields that may hold an image url, best first
		public static readonly string[] ImgPossibles = new string[] { "imgSrc", "uri", "text" };

		public static void Listen(jQueryObject el, Action<DropResult> fn) {
			el.Bind("dragenter", e => DomElement.CancelEvent(e))
			  .Bind("dragover",  e => DomElement.CancelEvent(e))
			  .Bind("drop",      e => {
				DomElement.CancelEvent(e);
				fn(Read(e));
				});
			}

		static DropResult Read(jQueryEvent e) {
			DataTransfer dt = e.OriginalEvent.DataTransfer;
			DropResult   dr = new DropResult();
			dr.target = e.Target;
			dr.files  = new List<LocalFile>();
			for (int i = 0; i < dt.Files.Length; i++) dr.files.Add((LocalFile)dt.Files[i]);

			dr.html   = Val(dt.GetData("text/html"));
			dr.text   = Val(dt.GetData("text/plain"));
			dr.uri    = Val((dt.GetData("text/uri-list") ?? "").Split("\n")[0].Trim());
			dr.imgSrc = ImgSrc(dr.html);
			dr.url    = dr.files.Count > 0 ? null : dr.imgSrc ?? dr.uri ?? dr.text;
			dr.urlPrime = dr.uri != dr.url ? dr.uri : null;
			return dr;
			}

		static string Val(string s) {
			return String.IsNullOrEmpty(s) ? null : s;
			}

		//- ImgSrc: src of the first <img> in dropped html (read as text, never parsed into the page)
			static string ImgSrc(string html) {
				if (html == null) return null;
				int i = html.IndexOf("<img");
				if (i < 0) return null;
				string tag = html.Substr(i);
				i = tag.IndexOf("src=");
				if (i < 0) return null;
				string q   = tag.Substr(i + 4, 1);
				string val = tag.Substr(i + 5);
				int    j   = val.IndexOf(q);
				if (j < 0 || (q != "\"" && q != "'")) return null;
				return Val(val.Substr(0, j).Replace("&amp;", "&"));
				}
		}

	/*  DropFileManager
			Reads dropped local files as data urls.
	*/
	public class DropFileManager
	{
		//-- fn(file, dataUrl) for each file read, then aw.Done()
		public void ReadLocalFilesAw(Await aw, List<LocalFile> files, Action<LocalFile, string> fn) {
			int left = files.Count;
			if (left == 0) { aw.Done(); return; }
			foreach (LocalFile file in files) {
				FileReader reader = new FileReader();
				reader.Onload  = () => { fn(file, (string)reader.Result); if (--left == 0) aw.Done(); };
				reader.Onerror = () => { Inform.Error("..ReadLocalFilesAw cannot read [{0}]", file.name); if (--left == 0) aw.Done(); };
				reader.ReadAsDataURL(file);
				}
			}
		}
}
