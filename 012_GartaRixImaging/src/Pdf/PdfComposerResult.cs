namespace GartaRix.Imaging.Pdf
{
    /// <summary>
    /// What IPdfComposer returns; the repo has no composer and no caller reads a member of it.
    /// </summary>
    public class PdfComposerResult<T>
    {
    }
}
