/*
 * Prepares images for the app: a data-URL image is loaded off screen, drawn onto a canvas scaled
 * to fit MaxWidth by MaxHeight, and returned as a JPEG data URL. UploadDataImgAw can then store
 * that data URL as a blob. WebSizeImgSrc and ResizeImg each remove the temporary element they add
 * to the body once the callback has run. Debug output appears only when the PnxDebugImg
 * local-storage flag was set when the class loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Async;
using System.Html;
using System.Html.Media.Graphics;
using System.Runtime.CompilerServices;
using jQueryApi;
using Awaiter;
using Nsb;
using Nsb.Classes;
using Nsb.Worm;
using PnxDollops;
using ThemeChain;

namespace LanneVan
{
	public class HyperImg : Nsb.Classes.Actor
	{
		public const string WhiteImgSrc = "data:image/jpeg;base64,/9j/4AAQSkZJRgABAQAAAQABAAD//gA7Q1JFQVRPUjogZ2QtanBlZyB2MS4wICh1c2luZyBJSkcgSlBFRyB2NjIpLCBxdWFsaXR5ID0gNzUK/9sAQwAIBgYHBgUIBwcHCQkICgwUDQwLCwwZEhMPFB0aHx4dGhwcICQuJyAiLCMcHCg3KSwwMTQ0NB8nOT04MjwuMzQy/9sAQwEJCQkMCwwYDQ0YMiEcITIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIy/8AAEQgAAQABAwEiAAIRAQMRAf/EAB8AAAEFAQEBAQEBAAAAAAAAAAABAgMEBQYHCAkKC//EALUQAAIBAwMCBAMFBQQEAAABfQECAwAEEQUSITFBBhNRYQcicRQygZGhCCNCscEVUtHwJDNicoIJChYXGBkaJSYnKCkqNDU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6g4SFhoeIiYqSk5SVlpeYmZqio6Slpqeoqaqys7S1tre4ubrCw8TFxsfIycrS09TV1tfY2drh4uPk5ebn6Onq8fLz9PX29/j5+v/EAB8BAAMBAQEBAQEBAQEAAAAAAAABAgMEBQYHCAkKC//EALURAAIBAgQEAwQHBQQEAAECdwABAgMRBAUhMQYSQVEHYXETIjKBCBRCkaGxwQkjM1LwFWJy0QoWJDThJfEXGBkaJicoKSo1Njc4OTpDREVGR0hJSlNUVVZXWFlaY2RlZmdoaWpzdHV2d3h5eoKDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uLj5OXm5+jp6vLz9PX29/j5+v/aAAwDAQACEQMRAD8A9/ooooA//9k=";
		public const double JpegQuality = 0.75;
		public static string WorkingImgSrc;
		public const int MaxWidth = 856;
		public const int MaxHeight = 2048;

		static HyperImg()
		{
			// Read once at class load, so changing the stored flag takes effect only after a
			// reload.
			PnxDebugImg = (bool)Storage.GetLocal("PnxDebugImg");
			jQuery.FromHtml("<img style='display:none'/>")
				.Attribute("src", WorkingImgSrc)
				.AppendTo(Document.Body);
		}

		private static readonly bool PnxDebugImg;



		// image support



		public static bool IsDataImg(string src)
		{
			return src != null && src.StartsWith("data:image");
		}


		public static bool IsWorkingImg(string src)
		{
			return src == WorkingImgSrc || src == WhiteImgSrc;
		}


		/// <summary>
		/// Gives a log label: the two known constants map to their names, anything else is
		/// shortened, and null counts as empty.
		/// </summary>
		public static string ImgShort(string src)
		{
			src = src ?? "";
			if (src == WorkingImgSrc) return "WorkingImgSrc";
			else if (src == WhiteImgSrc) return "WhiteImgSrc";
			else return Nsb.Classes.Strings.Shorten(src);
		}

		/// <summary>
		/// The blob gets the key tmp/&lt;new id&gt;.jpg, and fnUpdate receives that key after the
		/// store step. The inner Await is committed to awp, so the caller's chain waits for it.
		/// </summary>
		public static void UploadDataImgAw(Await awp, string dataUrl, Action<string> fnUpdate)
		{
			ThemeBase.AppUri = Dirt.AppUrl;
			var prm = new StoreParams();
			prm.partitionKey = "../images/templates";
			prm.rowKey = "tmp/" + Formulas.NewId + ".jpg";
			// Keeps only the base64 payload after the comma and drops the data URL header.
			prm.content64 = dataUrl.Split(",")[1];
			Debug("--UploadDataImgAw [{0}]", prm.rowKey);
			new Await()
			.AddAw(FileBlobBase.StoreBlobStringAw, prm)
			.AddDx(e =>
			{
				Debug("..UploadDataImgAw [{0}]", prm.rowKey);
				fnUpdate(prm.rowKey);
			})
			.Commit(awp);
		}

		/// <summary>
		/// Only data images are resized; any other source shows an error and fn is never called.
		/// </summary>
		public static void WebSizeImgSrc(string src, Action<string> fn)
		{
			if (IsDataImg(src))
			{
				// The src is set only after the load handler is attached, so the load event cannot
				// be missed.
				jQueryObject timg = jQuery.FromHtml("<img style='position:absolute;top:-50000px;left:-50000px'/>");
				timg.AppendTo(Document.Body)
				.Load(es => ResizeImg(timg, u =>
				{
					fn(u);
					timg.Remove();
				}, "#FFF"))
				.Attribute("src", src);
			}
			else
			{
				TileMaker.Instance.ButtonDefault();
				Pop.Ok("file type not supported");
				Inform.Error("Sizing non data image not supported [{0}]", src);
			}
		}

		/// <summary>
		/// These overloads forward to the full-argument methods below. Omitted trailing arguments
		/// arrive as undefined, so bgColor falls back to #FFF.
		/// </summary>
		[AlternateSignature]
		extern public static string ResizeImg(jQueryObject imgEl, Action<string> fn);
		[AlternateSignature]
		extern public static void Debug(string msg);
		[AlternateSignature]
		extern public static void Debug(string msg, object v1);
		[AlternateSignature]
		extern public static void Debug(string msg, object v1, object v2);
		[AlternateSignature]
		extern public static void Debug(string msg, object v1, object v2, object v3);


		/// <summary>
		/// Scales the image down to fit the limits and keeps its aspect ratio; smaller images keep
		/// their size. Example: 1000x3000 is portrait, so width becomes 1000*2048/3000 = 682 and
		/// height 2048. A 2000x2000 square takes the portrait branch and ends at 856x856.
		/// </summary>
		public static void ResizeImg(jQueryObject imgEl, Action<string> fn, string bgColor)
		{
			var cv = jQuery.FromHtml("<canvas style='position:absolute;top:-50000px;left:-50000px;'/>").AppendTo(Document.Body);
			var canvas = (NsbCanvas)cv[0];
			int width = imgEl.GetWidth();
			int height = imgEl.GetHeight();
			Debug("--ResizeImg {1}x{2} [{0}]", ImgShort(imgEl.GetAttribute("src")), width, height);
			if (width > height)
			{
				// landscape
				if (width > MaxWidth)
				{
					height = (int)Math.Round(height * MaxWidth / width);
					width = MaxWidth;
				}
			}
			else
			{
				// portrait
				if (height > MaxHeight)
				{
					width = (int)Math.Round(width * MaxHeight / height);
					height = MaxHeight;
				}
				// A portrait image can still be too wide after the height cap, so the width limit
				// is applied afterwards.
				if (width > MaxWidth)
				{
					height = (int)Math.Round(height * MaxWidth / width);
					width = MaxWidth;
				}
			}
			canvas.width = width;
			canvas.height = height;
			var ctx = canvas.getContext("2d");
			
			// The background is filled before drawing because JPEG has no transparency. Without
			// the fill, transparent pixels would come out black.
			Window.SetTimeout(() =>
			{
				ctx.fillStyle = bgColor ?? "#FFF";
				ctx.fillRect(0, 0, width, height);
				ctx.drawImage(imgEl[0], 0, 0, width, height);
				Debug("..ResizeImg {0}x{1}", width, height);
				fn(canvas.toDataURL("image/jpeg", JpegQuality));
				cv.Remove();
			}, 10);
		}

		/// <summary>
		/// Does nothing unless PnxDebugImg is set.
		/// </summary>
		public static void Debug(string msg, object v1, object v2, object v3, object v4)
		{
			if (PnxDebugImg) Inform.Debug(msg, v1, v2, v3, v4);
		}
	}
}
