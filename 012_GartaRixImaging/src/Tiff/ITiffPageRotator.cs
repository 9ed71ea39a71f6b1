namespace GartaRix.Imaging.Tiff
{
    /// <summary>
    /// Rotates pages of a TIFF document.
    /// </summary>
    public interface ITiffPageRotator : IDocumentPageRotator
    {
    }
}
