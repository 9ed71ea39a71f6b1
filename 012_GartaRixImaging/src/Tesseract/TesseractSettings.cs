/*
 * Groups Tesseract run options in a mutable settings object, with string constants for output
 * formats and language codes and an enum of engine modes.
 */
namespace GartaRix.Imaging.Tesseract
{
    public class TesseractSettings
    {
        /// <summary>
        /// Takes language codes such as the Languages constants; the setter does no checking, so
        /// null or unknown codes pass through.
        /// </summary>
        public string Languages { get; set; }

        public string DataFolder { get; set; }

        public string BinaryFolder { get; set; }

        public EngineMode EngineMode { get; set; }

        public PageSegmentMode PageSegmentMode {get;set;}
    }
    public class TesseractConfig
    {
        public const string PDF = "pdf";
        public const string TEXT = "txt";
    }    
    public class Languages
    {
        public const string ENGLISH = "eng";
        public const string FRENCH = "fra";
        public const string POLISH = "pol";
        public const string CHINESE = "chi_sim";
    }
    public enum EngineMode
    {
        /// <summary>
        /// Members get implicit values 0 to 3 in this order, so reordering them changes any stored
        /// or cast numeric values.
        /// </summary>
        Legacy,
        Lstm,
        LegacyLstm,
        Default
    }
}
