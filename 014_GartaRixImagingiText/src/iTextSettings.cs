using Microsoft.Extensions.Options;

namespace GartaRix.Imaging.iText
{

     /// <summary>
     /// Settings related to the iText library.
     /// </summary>
     public class iTextSettings
     {
          /// <summary>
          /// Shared default instance, with unethical reading off.
          /// </summary>
          public static readonly IOptions<iTextSettings> DefaultOptions = Options.Create(new iTextSettings());
          /// <summary>
          /// Settings related to reading PDFs.
          /// </summary>
          public ReadSettings Read { get; set; } = new ReadSettings(); 

          /// <summary>
          /// Settings related to reading PDFs.
          /// </summary>
          public class ReadSettings
          {
               /// <summary>
               /// Indicates if unethical reading is enabled. This allows the library to read encrypted PDFs with a blank user password
               /// </summary>
               public bool EnableUnethicalReading { get; set; }
          }
     }
}
