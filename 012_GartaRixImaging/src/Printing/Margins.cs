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

        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }
    }
}
