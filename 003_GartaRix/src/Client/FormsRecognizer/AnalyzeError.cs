namespace GartaRix.Client.FormsRecognizer
{
    //
    // Summary:
    //     If response is in error, this will contain the error code and message.
    public class AnalyzeError
    {
        /// <summary>
        /// Error code reported by the service for a failed analysis.
        /// </summary>
        public string Code { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Needed for deserialization into a new instance.
        /// </summary>
        public AnalyzeError()
        {
        }
    }
}
