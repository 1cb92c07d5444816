namespace LanneVan
{
    using jQueryApi;
    using Nsb;
    using PnxDollops;
    using System;
    using System.Collections.Generic;
    using System.Html;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A straightforward way to pop up a window --- easy opting, manages callbacks.
    /// </summary>
    public class PopWindow : Trunk
    {
        #region MEMBERS

        /// <summary>
        /// Permit one, but not two, invocations for the singleton Pop.
        /// </summary>
        private static PopWindow _instance;
        /// <summary>
        /// Guards Done so the close callback runs at most once per Show; Show clears it again.
        /// </summary>
        private static bool _returned;
        public readonly PopWindowOptions Opt = new PopWindowOptions();
        #endregion

        [AlternateSignature]
        public extern void Show(PopWindowOptions opts);

        /// <summary>
        /// Allow reference to pop window even if closed.
        /// </summary>
        [PreserveName, PreserveCase]
        public static void Done(bool ic)
        {
            // If instance closed, classes did not exist
            var opts = PopWindow._instance.Opt;

            // Only return once
            if (!PopWindow._returned)
            {
                // Set before closeFn is called, so a Done reached again from inside closeFn does
                // nothing.
                PopWindow._returned = true;
                if (opts.closeFn != null)
                {
                    opts.closeFn(ic);
                }
            }
        }

        /// <summary>
        /// The Pop available for options setting.
        /// </summary>
        public void Show(Action<PopWindowOptions> fn)
        {
            WindowInstance win;

            // Create a separate space for examining outer window object
            _instance = this;

            // Apply opts
            Opt.Set(fn);
            // Reset only after the options are applied, so each Show allows exactly one answer.
            _returned = false;

            // Center on screen
            int top = (int)Math.Max((int)Script.Literal("window.screenY || window.screenTop") + jQuery.Window.GetHeight() / 2 - this.Opt.height / 2, 0);

            // Centres on the parent window and never goes below 0. For example, screenX 100, width
            // 1200 and popup width 400 give left = 100 + 600 - 200 = 500.
            int left = (int)Math.Max((int)Script.Literal("window.screenX || window.screenLeft") + jQuery.Window.GetWidth() / 2 - this.Opt.width / 2, 0);

            // Opts set --- open the window as we wish (need to have width:height defaults supplied)
            win = Window.Open(Opt.url, "pnxpopwin", String.Format("toolbar=0,status=0,top={0},left={1},width={2},height={3},scrollbars=1", top, left, Opt.width, Opt.height));

            // The cover is drawn before we know whether the window opened; both the close monitor
            // and the blocked branch remove it.
            if (Opt.coverMsg != null)
                Trunk.Cover(Opt.coverMsg, win, Opt.coverSpinner);

            // Window open --- set up monitor checking for close every 21 ms.
            if (win != null && !win.Closed)
            {
                // Set monitor for closed window.
                Type.SetField(win, "NsbAppDone", "LanneVan.PopWindow.Done");

                // Pass on window params
                if (Opt.childParams != null)
                {
                    foreach (var opt in Opt.childParams)
                    {
                        // Each childParams entry becomes a field on the child window object under
                        // its own key.
                        Type.SetField(win, opt.Key, opt.Value);
                    }
                }

                // Declared before it is assigned so the callback can clear its own interval.
                int iTmr = 0;
                iTmr = Window.SetInterval(() =>
                    {
                        // A closed popup is only noticed by polling every 21 ms.
                        if (win.Closed)
                        {
                            Window.ClearInterval(iTmr);
                            if (Opt.coverMsg != null) 
                                Trunk.CloseCoverWindows();
                            // If Done already ran, _returned makes this call do nothing.
                            Done(false);
                        };

                    }, 21);
            }
            else
            {
                // Blocked by the browser --- uncover and answer as closed.
                if (Opt.coverMsg != null)
                    Trunk.CloseCoverWindows();
                // An opening that failed still answers once as closed (false), so the caller's
                // closeFn runs.
                Done(false);
            }
        }
    }

    /// <summary>
    /// Adds onto all options for 'Pop'.
    /// </summary>
    public sealed class PopWindowOptions
    {
        public Dictionary<string, object> childParams;
        public Action<bool> closeFn;
        public int height;
        public string url;
        public int width;

        /// <summary>
        /// Cover parent window while popped up window is opened.
        /// </summary>
        public string coverMsg;

        /// <summary>
        /// Animated spinner to draw attention to covered message.
        /// </summary>
        public string coverSpinner;

        [AlternateSignature]
        public extern PopWindowOptions Set(PopWindowOptions opt);
        public PopWindowOptions Set(Action<PopWindowOptions> fn)
        {
            // Accepts either a configuring function or a plain options object. An object is
            // deep-merged into this instance.
            switch (Type.GetScriptType(fn))
            {
                case "function":
                    fn(this);
                    break;
                default:
                    jQuery.Extend(true, this, fn);
                    break;
            }
            return this;
        }
    }
}
