// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Html;

namespace Nsb.Classes
{
	//-- data shapes: JSON sent to or read from the server, the page or the browser (cast, never checked)

	public sealed class BlobTransfer
	{
		public string partitionKey;
		public string rowKey;
		}

	public sealed class StoreParams
	{
		public string partitionKey;
		public string rowKey;
		public string content64;   // base64 bytes
		}

	//-- GetDir.php reply
	public sealed class DirMap
	{
		public string[] dirs;
		public string[] files;
		public string   dirpath;
		public int[]    sizes;
		public string[] imgsizes;  // "WxH", or null when not asked for
		}

	//-- what was dropped on a DropTarget
	public sealed class DropResult
	{
		public List<LocalFile> files;
		public string  url;       // imgSrc ?? uri ?? text; null for file drops
		public string  urlPrime;  // uri when it differs from url
		public string  html;      // text/html
		public string  imgSrc;    // first <img src> in html
		public string  uri;       // first line of text/uri-list
		public string  text;      // text/plain
		public Element target;
		}

	//-- a dropped local file (the browser's File)
	public sealed class LocalFile
	{
		public string name;
		public int    size;
		public string type;
		}

	//-- Facebook Graph reply
	public sealed class FbDataResult
	{
		public string  id;
		public string  name;
		public string  first_name;
		public string  last_name;
		public string  link;
		public FbError error;
		}

	public sealed class FbError
	{
		public string message;
		public string type;
		}

	//-- options a WordPress page passes to an entry point
	public sealed class WpOptions
	{
		public string type;
		public string keyClass;
		public string style;
		public string content;
		}
}
