namespace GartaRix.Imaging
{
    /// <summary>
    /// The rotation of one page of a document: its page number (from 1) and its rotation in degrees.
    /// </summary>
    public class PageRotation
    {
        public PageRotation(int pageNumber, int degrees)
        {
            PageNumber = pageNumber;
            Degrees = degrees;
        }

        public int PageNumber { get; }

        public int Degrees { get; }
    }
}
