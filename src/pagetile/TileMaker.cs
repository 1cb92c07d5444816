/*
 * Builds the tile maker page and sends the edited tile to the server to be rendered. BuildPage
 * adds the styles, creates the static Instance and the edit area, then registers CreateTile as the
 * handler named CreateTile. CreateTile posts the tile data and, on success, shows the returned
 * image.
 */
using System;
using System.Collections.Generic;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using PnxDollops;

namespace LanneVan
{
    /// <summary>
    /// The tile maker page; its page calls LanneVan.TileMaker.BuildPage().
    /// </summary>
    public class TileMaker : PageElements
    {
        public const string NextBtnEl = "#CreateTile";
        public static TileMaker Instance;

        public static jQueryObject NextBtnFace { get { return jQuery.Select(NextBtnEl); } }

        public TileMaker()
        {
            Instance = this;
            Element = Main;
        }

        public static void BuildPage()
        {
            Css.AddStyleOnce(typeof(TileMakerCss).FullName, Dirt.Pluginify(TileMakerCss.ClassCss));
            // The constructor assigns the static Instance, so it must run before the Instance
            // calls below.
            new TileMaker();
            Instance.CreateEditArea();
            Instance.FillUserProps();
            Dollop.Handlers["CreateTile"] = Instance.CreateTile;
            PnxSession.StartFbSession();
            BetaForm.Show();
        }

        /// <summary>
        /// The next button: the server renders the tile, which then shows with the share panel.
        /// </summary>
        public void CreateTile(jQueryEvent e)
        {
            Ping(PingItems.CreateTile);
            TileBlock tile = new TileBlock(EditArea, new List<jQueryObject>() { EditArea });
            // The tile's source is the current TileImg src, read before the request is sent.
            tile.Tile.source = TileImg.Src;
            jQuery.Ajax(new jQueryAjaxOptions
            {
                Type = "POST",
                Url = Uri.App("MakeTile.php"),
                DataType = "json",
                Data = new Dictionary("Data", tile.Data),
                Success = delegate(object data, string textStatus, jQueryXmlHttpRequest request)
                {
                    // The reply must be a JSON object with a url key, or the cast fails; the
                    // lookup is limited to TileView.
                    jQuery.Select("#TileImg", TileView).Attribute("src", (string)((Dictionary)data)["url"]);
                    jQuery.Select("#TileMakerShow, #TileMakerShare").Show();
                    TileView.Show();
                    SharePanel.Show();
                }
            });
        }
    }
}
