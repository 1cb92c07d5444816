/*
 * Manages the one shared TileImg as a dropped image is shown, loaded, repaired when broken and
 * copied into a data URL. DropImage first shows the working placeholder. After a short timer it
 * sets either web-sized data URLs read from dropped files or the dropped URL. The img load event
 * schedules ImgDataize unless the src is the placeholder or a template path. The broken event
 * tries the drop result's other candidate sources one per event, then falls back to dataizing.
 * Every path that schedules ImgDataize shares _imgDataizeTmr, and each clears it before or after
 * use so a pending run is replaced, not doubled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Linq;
using System.Html;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using PnxDollops;
using Trk = LanneVan.Trunk;

namespace LanneVan
{
	public class
	ImgManager : PnxSession
	{
		public static  TileImg     TileImg;

		public jQueryObject Background;
		       int          _imgDataizeTmr;

		/// <summary>
		/// True only when the current src is neither a data URL nor under templates/tmp; each read
		/// also logs the src.
		/// </summary>
		public bool         IsLibraryImg   { get {
							var s  =  TileImg.Src;
							Inform.Event (Script.Literal("arguments"), "template src = "+HyperImg.ImgShort(s));
							return !HyperImg.IsDataImg(s) && s.IndexOf(Uri.Join(Dirt.PluginUrl, "images/templates/tmp/")) <0;
							}}

		public static readonly string CopyingImgFace = "<img src='" + Uri.Join(Grass.PnxDollopsUrl, "images/loading.gif") + "' width='13' height='13'> <span style='opacity:0.5'>copying image...</span>";

		public ImgManager() {
			}

		/// <summary>
		/// Script# AlternateSignature overloads have no body and route to the five-argument form,
		/// which forwards to HyperImg.Debug.
		/// </summary>
		[AlternateSignature] public new static extern void Debug(string msg);
		[AlternateSignature] public new static extern void Debug(string msg, object v1);
		[AlternateSignature] public new static extern void Debug(string msg, object v1, object v2);
		[AlternateSignature] public new static extern void Debug(string msg, object v1, object v2, object v3);
		public new static void Debug(string msg, object v1, object v2, object v3, object v4) {
			HyperImg.Debug(msg, v1, v2, v3, v4);
			}

		//-------------------------------------------------------
		/*  DropImage
				Successful IMG drop triggers a temporary working
				renderer.  When the image renders, its onload event is triggered below.
		*/

		protected void DropImage(DropResult dr) {
			            // Tag is "dataImg" for a data URL, otherwise the URL, or "file" when the
			            // drop has no url.
			            Trk.Ping("SelectCustomTile", HyperImg.IsDataImg(dr.url)? "dataImg": dr.url??"file");

			TileMaker.Instance.ButtonDefault();
			TileImg.DropData = dr;
			// The placeholder makes OnImgLoadEv return early, so it is never dataized.
			TileImg.Src      = HyperImg.WorkingImgSrc;

			// The 51 ms delay lets the placeholder render before the real source is assigned.
			Window.SetTimeout(() => {
				if (dr.files != null && dr.files.Count > 0) {
					new Awaiter.Await().
					    AddDl((Awaiter.Await aw) => {
						new DropFileManager().ReadLocalFilesAw(aw, dr.files, (LocalFile file, string dataUrl) => {
							HyperImg.WebSizeImgSrc(dataUrl, (string url) => TileImg.Src = url);
							});
						}).
					Commit();
					// Runs right after Commit, before the file reads finish.
					TileMaker.Instance.ButtonCopy();
					}
				else { TileImg.Src = dr.url;
					TileMaker.Instance.ButtonCopy();
					}
				}
				, 51
				);
			}

		//-------------------------------------------------------
		/*  OnImgLoad
				ImgLoadEv and ImgBrokenEv are activated by manual img load or when
				the dollop assigns the broken image src, or when the server sends one
		*/
		protected void OnImgLoadEv(jQueryEvent e) {
			var  s = TileImg.LastImgSrc = TileImg.Src;
			Debug ("--OnImgLoadEv [{0}]", HyperImg.ImgShort(s));

			if (HyperImg.IsWorkingImg(s)) return;
			// Templates, whether from the server's tmp folder or the library, are kept as links
			// and not copied.
			if (s.IndexOf(Uri.Join(Dirt.PluginUrl, "images/templates/tmp/")) >= 0) return;  // onload from server
			if (s.IndexOf(Uri.Join(Dirt.PluginUrl, "images/templates/"))     >=0) return;  // library img direct options
			Window.ClearTimeout(_imgDataizeTmr);
			// Debounce: repeated load events within 51 ms produce one ImgDataize.
			_imgDataizeTmr = Window.SetTimeout(ImgDataize, 51);
			}

		protected void OnImgBrokenEv(jQueryEvent e) {
			Window.ClearTimeout(_imgDataizeTmr);
			// The wanted source is compared, not Src, which may already hold the placeholder.
			string htmlImg = TileImg.TileWantedSrc;
			Debug ("--OnImgBrokenEv [{0}]", HyperImg.ImgShort(htmlImg));

			var    ddr     = TileImg.DropData;
			if (ddr == null) { Inform.Error("..OnImgBrokenEv missing drop result data");
				return; }
			// Same object viewed as a name-indexed map, so nulling an entry changes DropData
			// itself.
			var   p = ddr.As<Dictionary<string,string>>();  // slide under C# static checking

			//----------- diagnostic data dump
				var dump = (Dictionary)jQuery.Extend(new Dictionary {}, p);
				dump["html"] = HyperImg.ImgShort((string)dump["html"]);
				Inform.Dump(dump);
				ddr.target = null;

			//-------------- actual work ------
				Action fn = null;
				foreach (string s in DropTarget.ImgPossibles) {
					// Because edits persist in DropData, each broken event uses up one candidate:
					// when a tried candidate also fails it matches the wanted src here, is nulled,
					// and the loop moves to the next.
					if (p[s] == htmlImg) p[s] = null;  // don't try to fix with our own broken img
					if (p[s] != null) {
						Debug("..OnImgBrokenEv trying [{0}]", s);
						TileImg.Src = HyperImg.WorkingImgSrc;
						// Placeholder first, then the candidate 1 ms later, so the swap fires a
						// fresh load or error event.
						if (fn == null) fn = () => { TileImg.Src = p[s]; };
						Window.SetTimeout(fn, 1);
						return;
						}
					}

			Debug("..OnImgBrokenEv trying dataizing");
			TileImg.Src = HyperImg.WorkingImgSrc;
			// No candidates left, so try copying the wanted src to a data URL instead.
			_imgDataizeTmr = Window.SetTimeout(ImgDataize, 51);
			}

		//- ImgDataize
			void ImgDataize() {
				Window.ClearTimeout(_imgDataizeTmr);
				var src = TileImg.TileWantedSrc;
				// A null wanted src means there is nothing to copy.
				if (src == null) return;  // jquery noise onload

				TileImg.LastImgSrc = src;
				// Data URLs and tmp templates are not copied again.
				if (HyperImg.IsDataImg(src) || src.IndexOf(Uri.Join(Dirt.PluginUrl, "images/templates/tmp"))>=0) {
					//-- silent not dataized; could be a template
					if (HyperImg.IsDataImg(src)) {
						if (TileImg.DropData.urlPrime != null) {
							Debug ("--ImgDataize silent [{0}]", HyperImg.ImgShort(TileImg.DropData.urlPrime));
							TileImg.SrcDataize(TileImg.DropData.urlPrime, (string url) => { TileImg.Src = url; }, null);
							// Cleared so urlPrime is dataized only once, which stops this branch
							// from repeating.
							TileImg.DropData.urlPrime = null;  // resuse breaking loops
							}
						}
					TileMaker.Instance.ButtonDefault();
					return;
					}
				Debug ("--ImgDataize [{0}]", HyperImg.ImgShort(src));

				// Any other src is copied to a data URL; on failure the user gets a retry message.
				TileImg.SrcDataize(src, (string url) => { TileImg.Src = url; }, (string e) => Pop.Ok("Unable to make copy of image.\nTry again or try another.")  );
				}

		}//ImgManager
}
