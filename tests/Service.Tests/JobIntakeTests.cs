/*
 * Drops job files of each processor family into the running service's send queue and checks the
 * Outbox rows it writes to SQLite. The families are XML, JSON, CTL and EML, along with files that
 * are refused. Run owns one ServiceHost and a temporary documents folder. Document writes
 * attachments there, Drop writes the job file into the queue, and WaitForOutboxAsync polls until
 * the expected rows exist and the job file has left the queue. Pdf and MakeTiff build minimal PDF
 * and fax TIFF bytes in memory; FeederTests reuses both.
 */
using Xunit;
using System.Text;
using BitMiracle.LibTiff.Classic;
using Microsoft.Data.Sqlite;

namespace Service.Tests;

/// <summary>
/// Job intake through the running service: job files of each processor family dropped
/// into the Send queue become Outbox rows. The fax service is out of reach (ServiceUrl on a closed
/// port), so the rows stay in the Outbox to be looked at.
/// </summary>
public class JobIntakeTests : IClassFixture<JobIntakeTests.Run>
{
    private readonly Run _run;

    public JobIntakeTests(Run run)
    {
        _run = run;
    }

    [Fact]
    public async Task XmlJob_CoverPageTiffAndText_OneDocumentForTwoRecipients()
    {
        // The cover PDF carries empty form fields. The test later finds the job's SenderName in
        // the resulting document.
        var cover = _run.Document("cover.pdf", Pdf("FAX COVER", "sendername", "pages"));
        var tiff = _run.Document("scan.tif", MakeTiff(2));
        var text = _run.Document("note.txt", Encoding.UTF8.GetBytes("a note"));
        _run.Drop("job.xml", $"""
            <FaxJob><Tag>xml-7</Tag><CoverPageFile>{cover}</CoverPageFile>
              <Recipients><Recipient><DialNumber>5550101</DialNumber></Recipient><Recipient><DialNumber>5550102</DialNumber></Recipient></Recipients>
              <Attachments><Attachment><FileName>{tiff}</FileName><DeleteWhenDone>true</DeleteWhenDone></Attachment>
                <Attachment><FileName>{text}</FileName></Attachment></Attachments>
              <CoverPage><SenderName>Ann Sender</SenderName></CoverPage></FaxJob>
            """);

        var rows = await _run.WaitForOutboxAsync("job.xml", 2);
        Assert.Equal(new[] { "5550101", "5550102" }, rows.Select(r => r.DialNumber));
        // Both recipients share one FileName, so one document serves both rows. Its four pages are
        // 1 cover page, 2 TIFF pages and 1 text page.
        Assert.All(rows, r => Assert.Equal(("Xml", "xml-7", 4, rows[0].FileName), (r.Processor, r.Tag, r.TotalPages, r.FileName)));
        var document = Encoding.Latin1.GetString(File.ReadAllBytes(rows[0].FileName));
        Assert.StartsWith("%PDF", document);
        Assert.Contains("Ann Sender", document);
        // DeleteWhenDone removed the TIFF. The text attachment, which lacks it, stays.
        Assert.False(File.Exists(tiff));
        Assert.True(File.Exists(text));
        Assert.False(File.Exists(_run.QueueFile("job.xml")));
    }

    [Fact]
    public async Task JsonJob()
    {
        var pdf = _run.Document("letter.pdf", Pdf("letter"));
        // In a $$ raw string, {{pdf}} interpolates while single braces stay literal JSON.
        _run.Drop("job.json", $$"""
            { "faxjob": { "tag": "json-7", "recipients": [ { "dialNumber": "5550201" } ],
              "attachments": [ { "fileName": "{{pdf}}" } ] } }
            """);

        var row = Assert.Single(await _run.WaitForOutboxAsync("job.json", 1));
        Assert.Equal(("5550201", "Json", "json-7", 1), (row.DialNumber, row.Processor, row.Tag, row.TotalPages));
    }

    [Fact]
    public async Task CtlJob_TakesTheAttachmentBesideIt()
    {
        // the attachment arrives first and is no job file of its own
        File.WriteAllBytes(_run.QueueFile("order9.tif"), MakeTiff(1));
        _run.Drop("order9.ctl", "recipientAddress: 5550301\nfilename: order9.tif\ntrackingKey: ctl-9\n");

        var row = Assert.Single(await _run.WaitForOutboxAsync("order9.ctl", 1));
        Assert.Equal(("5550301", "Ctl", "ctl-9", 1), (row.DialNumber, row.Processor, row.Tag, row.TotalPages));
        // Both the ctl file and the attachment it named must have left the queue.
        Assert.Empty(Directory.GetFiles(_run.QueueFolder, "order9.*"));
    }

    [Fact]
    public async Task CtlJob_FileNameWithColon()
    {
        var tiff = _run.Document("scan 10:30.tif", MakeTiff(1));
        // The path contains a colon of its own after the key's colon. The row must still show the
        // attachment's single page.
        _run.Drop("order10.ctl", $"recipientAddress: 5550302\nfilename: {tiff}\n");

        var row = Assert.Single(await _run.WaitForOutboxAsync("order10.ctl", 1));
        Assert.Equal(("5550302", 1), (row.DialNumber, row.TotalPages));
    }

    [Fact]
    public async Task EmlJob_TextAttachmentNotBase64_AndTheNextAttachment()
    {
        var pdf = Convert.ToBase64String(Pdf("mailed"));
        _run.Drop("mail.eml", $"From: Ann <ann@example.test>\r\nTo: 5550701@fax.localhost\r\nMessage-ID: <eml-7@example.test>\r\n"
            + "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b\"\r\n\r\n"
            + "--b\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=note.txt\r\n\r\na note\r\n"
            + $"--b\r\nContent-Type: application/pdf\r\nContent-Disposition: attachment; filename=letter.pdf\r\n"
            + $"Content-Transfer-Encoding: base64\r\n\r\n{pdf}\r\n--b--\r\n");

        var row = Assert.Single(await _run.WaitForOutboxAsync("mail.eml", 1));
        // Two pages: one from the plain-text part, which carries no transfer encoding, and one
        // from the base64 PDF.
        Assert.Equal(("5550701", "Eml", 2), (row.DialNumber, row.Processor, row.TotalPages));
    }

    [Fact]
    public async Task FilesNoProcessorAcceptsOrThatFail_AreSetAside()
    {
        _run.Drop("notes.txt", "not a job");
        _run.Drop("missing.xml", "<FaxJob><Recipients><Recipient><DialNumber>5550601</DialNumber></Recipient></Recipients>"
            + "<Attachments><Attachment><FileName>/nonexistent/a.pdf</FileName></Attachment></Attachments></FaxJob>");
        // the second attachment names no file: the job is not sent with the first alone
        var pdf = _run.Document("first.pdf", Pdf("first"));
        _run.Drop("partial.xml", "<FaxJob><Recipients><Recipient><DialNumber>5550602</DialNumber></Recipient></Recipients>"
            + $"<Attachments><Attachment><FileName>{pdf}</FileName></Attachment><Attachment /></Attachments></FaxJob>");

        // Every refused file is renamed to .bad instead of producing rows.
        await Run.WaitUntil(() => File.Exists(_run.QueueFile("notes.bad")) && File.Exists(_run.QueueFile("missing.bad"))
            && File.Exists(_run.QueueFile("partial.bad")));
        // A count of 0 succeeds only once the job file is gone from the queue, so the empty result
        // means the service handled the file and wrote no row.
        Assert.Empty(await _run.WaitForOutboxAsync("missing.xml", 0));
        Assert.Empty(await _run.WaitForOutboxAsync("partial.xml", 0));
    }

    /// <summary>
    /// A one-page PDF showing text, with empty text fields of the given names.
    /// </summary>
    internal static byte[] Pdf(string text, params string[] fields)
    {
        // Objects 1 to 5 are fixed, so the field widgets are objects 6, 7 and so on. Two fields
        // give "6 0 R 7 0 R".
        var widgets = string.Join(" ", fields.Select((_, i) => $"{6 + i} 0 R"));
        var content = $"BT /F1 12 Tf 72 720 Td ({text}) Tj ET";
        var objects = new List<string>
        {
            $"<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [{widgets}] /DA (/F1 12 Tf 0 g) /DR << /Font << /F1 5 0 R >> >> >> >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> /Annots [{widgets}] >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
        };
        // Each field's rectangle sits 40 points below the one before: the first spans y 600 to
        // 620, the second 560 to 580.
        objects.AddRange(fields.Select((name, i) => $"<< /Type /Annot /Subtype /Widget /FT /Tx /T ({name}) /Rect [72 {600 - 40 * i} 400 {620 - 40 * i}] /P 3 0 R /DA (/F1 12 Tf 0 g) >>"));
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            // Each offset is the builder's length before the object. This equals a byte offset
            // because Latin1 writes one byte per char.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        // Entry 0 is the free head with generation 65535. Each object then gets a 20-byte entry
        // with its offset padded to 10 digits.
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        // Size counts object 0 as well, so it is the object count plus one.
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }

    /// <summary>
    /// Fax pages: 1728 pixels wide, 204 x 196 dpi, CCITT G4.
    /// </summary>
    internal static byte[] MakeTiff(int pages)
    {
        var stream = new MemoryStream();
        using (var tiff = Tiff.ClientOpen("fax", "w", stream, new TiffStream()))
        {
            for (var page = 0; page < pages; page++)
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, 1728);
                tiff.SetField(TiffTag.IMAGELENGTH, 100);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                tiff.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                tiff.SetField(TiffTag.XRESOLUTION, 204.0);
                tiff.SetField(TiffTag.YRESOLUTION, 196.0);
                tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                tiff.SetField(TiffTag.ROWSPERSTRIP, 100);
                tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                // Each page records its zero-based number and the total page count.
                tiff.SetField(TiffTag.PAGENUMBER, page, pages);
                for (var row = 0; row < 100; row++)
                    tiff.WriteScanline(new byte[1728 / 8], row);
                tiff.WriteDirectory();
            }
        }
        return stream.ToArray();
    }

    public record OutboxRow(string DialNumber, string Processor, string Tag, int TotalPages, string FileName);

    /// <summary>
    /// The service with its fax service out of reach, and a folder for attachments.
    /// </summary>
    public sealed class Run : IDisposable
    {
        private readonly string _documents = Path.Combine(Path.GetTempPath(), "intake-tests-" + Guid.NewGuid().ToString("N"));

        public Run()
        {
            Directory.CreateDirectory(_documents);
            Service = new ServiceHost();
        }

        public ServiceHost Service { get; }

        public string QueueFolder => Path.Combine(Service.Folder, "queues", "send");

        public string QueueFile(string name) => Path.Combine(QueueFolder, name);

        public string Document(string name, byte[] data)
        {
            var path = Path.Combine(_documents, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Latin1 matches how the queue files' PDF text is read back, one byte per char.
        /// </summary>
        public void Drop(string name, string text) => File.WriteAllText(QueueFile(name), text, Encoding.Latin1);

        /// <summary>
        /// The Outbox rows made from the job file (JobFile as the service names it), once there
        /// are count of them.
        /// </summary>
        public async Task<List<OutboxRow>> WaitForOutboxAsync(string jobFile, int count)
        {
            var rows = new List<OutboxRow>();
            await WaitUntil(() =>
            {
                using var db = new SqliteConnection("Data Source=" + Path.Combine(Service.Folder, "eris.db"));
                db.Open();
                using var command = db.CreateCommand();
                command.CommandText = "SELECT DialNumber, Processor, Tag, TotalPages, FileName FROM Outbox WHERE JobFile = $jobFile ORDER BY Id";
                // The service stores JobFile relative to its folder, as queues/send/name.
                command.Parameters.AddWithValue("$jobFile", Path.Combine("queues", "send", jobFile));
                using var reader = command.ExecuteReader();
                rows.Clear();
                while (reader.Read())
                    rows.Add(new OutboxRow(reader.GetString(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2),
                        reader.GetInt32(3), reader.GetString(4)));
                // Both the row count and the job file's absence must hold, so rows written while
                // the file is still queued do not end the wait early.
                return rows.Count == count && !File.Exists(QueueFile(jobFile));
            });
            return rows;
        }

        public static async Task WaitUntil(Func<bool> condition)
        {
            // Up to 100 tries 200 ms apart, about 20 seconds. The condition is evaluated once more
            // inside the final assertion.
            for (var i = 0; i < 100 && !condition(); i++)
                await Task.Delay(200);
            Assert.True(condition());
        }

        public void Dispose()
        {
            // Stops the service before deleting the attachments folder.
            Service.Dispose();
            Directory.Delete(_documents, true);
        }
    }
}
