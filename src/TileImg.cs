/*
 * Wraps a tile's img element with a detached thumbnail img and keeps the two in step. Setting Src
 * records the wanted source and resolves bare file names under the plugin's images/templates
 * folder. It also copies the result to the thumbnail unless it is the working image. SrcDataize
 * loads a source as a data URL and passes it on only while LastImgSrc still names that source.
 */
namespace LanneVan
{
    using jQueryApi;
    using Nsb;
    using Nsb.Classes;
    using System;
    using System.Html;

    public class TileImg : HyperImg
    {
        public TileImg(jQueryObject imgEl)
        {
            this._thumbnailImg = jQuery.FromHtml("<img/>");
            this.Element = imgEl;
            // WorkingImgSrc is static on HyperImg, so every new TileImg resets the shared working
            // image for all instances.
            HyperImg.WorkingImgSrc = Uri.Join(Dirt.PluginUrl, "images/WorkingBackground.jpg");
        }

        #region MEMBERS

        private DropResult _dropResult;
        private string _lastImgSrc;
        private jQueryObject _thumbnailImg;
        private string _tileWantedSrc;

        #endregion

        public string Src
        {
            get
            {
                return this.Element.GetAttribute("src");
            }


            set
            {
                Debug("--TileImg.Src [{0}]", ImgShort(value));

                this.TileWantedSrc = value;

                if (!HyperImg.IsDataImg(value))
                {
                    // Example: brick.png becomes Uri.Join(Dirt.PluginUrl, "images/templates",
                    // "brick.png"), while /a.png or an http URL is kept as given.
                    if (!value.StartsWith("/")
                        && !value.StartsWith("http"))
                        value = Uri.Join(Dirt.PluginUrl, "images/templates", value);
                }
                this.Element.Attribute("src", value);

                // The working image is shown on the tile but never copied to the thumbnail, so the
                // thumbnail keeps the last real image.
                if (!IsWorkingImg(value))
                    this.ThumbnailImg.Attribute("src", value);
            }
        }

        public string TileWantedSrc
        {
            get { return this._tileWantedSrc; }

            set
            {
                // Ignore requests for the working image
                if (!IsWorkingImg(value))
                    this._tileWantedSrc = value;
            }
        }

        public DropResult DropData
        {
            get { return this._dropResult; }

            set { this._dropResult = value; }
        }

        public string LastImgSrc
        {
            get { return this._lastImgSrc; }

            set { this._lastImgSrc = value; }
        }

        public jQueryObject ThumbnailImg
        {
            get { return this._thumbnailImg; }

            set { this._thumbnailImg = value; }
        }

        public void SrcDataize(string src, Action<string> fnDone, Action<string> fnError)
        {
            // ButtonCopy is called before the load, and ButtonDefault is called in both the error
            // and success handlers, so either outcome restores the button.
            TileMaker.Instance.ButtonCopy();
            new Awaiter.Await()
                .AddAw(ImageMagic.GetDataUrlAw, src)
                .HandleDl("Ajax Load Error", aw =>
                {
                    var argSrc = (string)aw["src"];
                    TileMaker.Instance.ButtonDefault();
                    // Errors for a source other than the current LastImgSrc are swallowed without
                    // calling fnError.
                    if (this.LastImgSrc == argSrc)
                    {
                        if (fnError != null)
                            fnError(src);
                        Debug("..SrcDataize error [{0}]", HyperImg.ImgShort(src));
                    }

                    // Ignore subsequent reports of problem
                    aw.Abort();
                })
                .AddDx(aw =>
                {
                    var dataUrl = (string)aw.Result;
                    var argSrc = (string)aw["src"];
                    TileMaker.Instance.ButtonDefault();
                    // The stale check applies only when fnError is given. With a null fnError, a
                    // result for an older source still reaches fnDone.
                    if (this.LastImgSrc != argSrc && fnError != null)
                    {
                        Debug("..SrcDataize abort [{0}]!=[{1}]", ImgShort(this.LastImgSrc),
                            ImgShort(argSrc));
                    }
                    else
                    {
                        Debug("..SrcDataize [{0}]", HyperImg.ImgShort(dataUrl));

                        // Results that are not data URLs are dropped. On success,
                        // DropData.urlPrime is cleared before fnDone receives the data URL.
                        if (HyperImg.IsDataImg(dataUrl))
                        {
                            this.DropData.urlPrime = null;
                            if (fnDone != null)
                                fnDone(dataUrl);
                        }
                    }
                }).Commit();
        }
    }
}
