namespace GartaRix.Imaging.Pdf
{
    /// <summary>
    /// What OCR gives back: a searchable PDF or plain text (see TesseractConfig).
    /// </summary>
    public enum SearchablePdfOutput
    {
        Pdf,
        Text
    }
}
