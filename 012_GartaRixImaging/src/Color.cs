/*
 * An immutable RGB colour of three bytes, each 0 to 255, set only through the constructor.
 */
namespace GartaRix.Imaging
{
    /// <summary>
    /// An RGB colour.
    /// </summary>
    public struct Color
    {
        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }
    }
}
