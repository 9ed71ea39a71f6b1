namespace WelsaRix.FaxServer.Imaging
{
    /// <summary>
    /// Document conversions of the fax server.
    /// </summary>
    public static class FaxDocumentServer
    {
        /// <summary>
        /// Writes a fax image to destFile in fine resolution (standard resolution pages get each
        /// row twice); returns the pages written.
        /// </summary>
        public static int ConvertImageFile(string imageFile, string destFile)
        {
            return ImageConverter.CopyPages(imageFile, destFile, true);
        }
    }
}
