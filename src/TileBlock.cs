/*
 * Builds a serializable Tile from a tile element and a list of elements that each hold front and
 * back textareas. The constructor makes one TextBlock per element and collects their TextBlk
 * results, then records the tile's position, size and frame. Data returns the Tile as JSON.
 */
namespace LanneVan
{
    using jQueryApi;
    using Nsb;
    using Nsb.Classes;
    using System.Collections.Generic;
    using System.Serialization;

    /// <summary>
    /// This is used to make template/dynamic and/or textual object into tiles.
    /// </summary>
    public class TileBlock
    {
        #region CLASS_CSS

        /// <summary>
        /// Styles the measuring divs TextBlock creates: lines are inline and relative, so
        /// TextLine.Line adds the block offset to their positions.
        /// </summary>
        private const string ClassCss = @"
div.TextBlock {
    position: absolute;
    overflow: hidden;
}
div.TextBlock>div {
    position: relative;
    display: inline-block;
    overflow: hidden;
    white-space: nowrap;
}
        ";
        #endregion

        public readonly Tile Tile;

        public const string Plug = "make your own tile melnebex.com/tiles";

        private readonly List<TextBlock> _blocks = new List<TextBlock>();

        public TileBlock(jQueryObject tile, List<jQueryObject> list)
        {
            // Added once per type name, so building many tiles doesn't repeat the style.
            Css.AddStyleOnce(typeof(TileBlock).FullName, ClassCss);
            this.Tile = new Tile();
            foreach (var el in list)
            {
                jQueryObject areas = jQuery.Select("textarea", el);
                // The last textarea is the front text and the first is the back; with one textarea
                // both are the same element.
                TextBlock block = new TextBlock().FromTextareas(areas.Last(), areas.First(), TileMaker.Instance.Background);
                this._blocks.Add(block);
                this.Tile.blocks.Add(block.Block);
            }

            // The frame comes from the first element only, so list must not be empty.
            jQueryObject backEl = list[0].Find(".TileBack");
            int frameWidth = (backEl.GetCSS("border-top-width") ?? "0").ParseInt();
            jQueryPosition pos = tile.Position();
            this.Tile.top = pos.Top;
            this.Tile.left = pos.Left;
            this.Tile.width = tile.GetWidth();
            this.Tile.height = tile.GetHeight();
            this.Tile.quality = 75;
            this.Tile.frameWidth = frameWidth;
            this.Tile.frameColor = new NColor().Parse(backEl.GetCSS("border-top-color")).ToPhpa();
            this.Tile.frameRadius = 0;
        }

        /// <summary>
        /// Serialized on each read, so it reflects later changes to Tile.
        /// </summary>
        public string Data { get { return Json.Stringify(this.Tile); } }
    }

    public sealed class Tile
    {
        public List<TextBlk> blocks = new List<TextBlk>();
        public string frameColor;
        public int frameRadius;
        public int frameWidth;
        public int height;
        public string key;
        public int left;
        public int quality;
        public string source;
        public int top;
        public int width;
    }
}
