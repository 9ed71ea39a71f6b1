/*
 * Names Tesseract's page segmentation modes; each member's number is the value passed as --psm, so
 * the numbers must stay as written.
 */
namespace GartaRix.Imaging.Tesseract
{
    /// <summary>
    /// Tesseract's page segmentation modes (its --psm values).
    /// </summary>
    public enum PageSegmentMode
    {
        OsdOnly = 0,
        AutoOsd = 1,
        AutoOnly = 2,
        Auto = 3,
        SingleColumn = 4,
        SingleBlockVertText = 5,
        SingleBlock = 6,
        SingleLine = 7,
        SingleWord = 8,
        CircleWord = 9,
        SingleChar = 10,
        SparseText = 11,
        SparseTextOsd = 12,
        RawLine = 13
    }
}
