/*
 * Declares cover page creation from input and output streams and a CoverPageModel, with an
 * optional template stream; closeStreams defaults to false.
 */
using System.IO;
using System.Threading.Tasks;

namespace GartaRix.Imaging.Pdf
{
    public interface ICoverPageCreator
    {
        ValueTask<bool> CreateAsync(Stream inputStream, Stream outputStream, CoverPageModel model, bool closeStreams = false);

        ValueTask<bool> CreateAsync(Stream coverTemplateStream, Stream inputStream, Stream outputStream, CoverPageModel model, bool closeStreams = false);
    }
}
