// The maker's own library (no registry has it), written from its callers in src/.
using System;
using jQueryApi;

namespace Nsb
{
	/*  PopOptions
			What Nsb.Classes.Pop.Configure lets its caller set.
	*/
	public sealed class PopOptions
	{
		public string            Msg;        // html of the content area
		public string            Classes;    // extra classes of the box
		public string            Style;      // css text added once to the page
		public Dictionary        Css;        // css of the box
		public bool              Hider;      // cover the page behind the box
		public bool              Glass;      // a clear pane under the box: a click outside the box closes it
		public bool              Draggable;  // the box moves with the mouse
		public bool              Cancel;     // show a cancel button
		public jQueryEventHandler CancelFn;  // run by the cancel button before the box closes
		}
}
