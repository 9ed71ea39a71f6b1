namespace GartaRix.Imaging.Pdf
{
    /// <summary>
    /// Rotates pages of a PDF document.
    /// </summary>
    public interface IPdfPageRotator : IDocumentPageRotator
    {
    }
}
