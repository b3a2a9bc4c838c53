// Stand-in for the host's colour namespace: colours by colour index.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock, ByColor, ByAci, ByPen, Foreground, LayerOff, LayerFrozen, None }

    public sealed class Color
    {
        private static readonly string[] names = { "ByBlock", "red", "yellow", "green", "cyan", "blue", "magenta", "white" };

        private Color(ColorMethod colorMethod, short colorIndex)
        {
            ColorMethod = colorMethod;
            ColorIndex = colorIndex;
        }

        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }

        /// <summary>
        /// The name of a standard colour, "ByLayer", or else the colour index.
        /// </summary>
        public string ColorName => ColorIndex < names.Length ? names[ColorIndex] : ColorIndex == 256 ? "ByLayer" : ColorIndex.ToString();

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            return new Color(colorMethod, colorIndex);
        }

        public override string ToString()
        {
            return ColorName;
        }
    }
}
