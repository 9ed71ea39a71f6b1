// Stands in for Syncfusion.OfficeChart's chart rendering options (not to be used), as 020 sets them
// for Word and PowerPoint. LibreOffice draws charts into the PDF as vector graphics, so the settings
// are kept but change nothing.
namespace Syncfusion.OfficeChart
{
    public enum ScalingMode
    {
        Best
    }

    public enum ExportImageFormat
    {
        Jpeg
    }

    public class ChartRenderingOptions
    {
        public ScalingMode ScalingMode { get; set; }

        public ExportImageFormat ImageFormat { get; set; }
    }
}
