/*
 * Declares a canvas element and its 2D context as C# types so script code can call drawing and
 * export methods on them; the C# bodies here return null or do nothing.
 */
namespace LanneVan
{
    using System.Html;
    using System.Runtime.CompilerServices;
    public abstract class NsbCanvas : Element
    {
        public int height;

        public int width;

        public NsbCtx getContext(string dim)
        {
            return null;
        }

        public string toDataURL(string type, double quality)
        {
            return null;
        }
    }

    public abstract class NsbCtx
    {
        public string fillStyle;

        /// <summary>
        /// With AlternateSignature, the three- and five-argument forms emit calls to the same
        /// drawImage as the nine-argument one.
        /// </summary>
        [AlternateSignature]
        public extern void drawImage(Element el, int x, int y);

        [AlternateSignature]
        public extern void drawImage(Element el, int x, int y, int w, int h);

        public void drawImage(Element el, int sx, int sy, int sw, int sh, int x, int y, int w, int h) { }

        public void fillRect(int x, int y, int w, int h) { }
    }
}
