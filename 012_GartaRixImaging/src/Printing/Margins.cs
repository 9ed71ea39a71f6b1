/*
 * Holds four page margins as immutable integers in points, set once through the constructor in
 * left, right, top, bottom order.
 */
namespace GartaRix.Imaging.Printing
{
    /// <summary>
    /// Page margins, in points.
    /// </summary>
    public class Margins
    {
        public Margins(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public int Left { get; }

        public int Right { get; }

        public int Top { get; }

        public int Bottom { get; }
    }
}
