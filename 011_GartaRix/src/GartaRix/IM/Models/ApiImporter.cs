/*
 * Defines the job, recipient, attachment and notification data that the rest of the program passes
 * around, and a set of IJobFormatter classes, one per job-file format, that turn dropped files
 * into a JobInfo. A caller can offer the raw file text to IsValidJobFile to find the format that
 * claims it, then pass the file path to that formatter's ParseJobFile to get recipients,
 * attachments and a Tag. After sending, CreateStatusFile and CreateReceiveFile write results back
 * in the format's own shape; only GfiJobFormatter and XmlJobFormatter produce files, and the rest
 * return false. The formatters share no state beyond a static logger each.
 */
namespace GartaRix.IM.Models {
  using System;
  using System.Collections.Generic;

  public class FaxReceiveInfo {

    public GartaRix.Client.FaxResult FaxResult { get; set; }

    public string JobId { get; set; }

    public string CalledNumber { get; set; }

    public string CallingNumber { get; set; }

    public string RemoteId { get; set; }

    public int PagesReceived { get; set; }

    public int ConnectTime { get; set; }

    public int ConnectSpeed { get; set; }

    public System.DateTime ReceivedOn { get; set; }

    public string ReceiveFile { get; set; }
  }

  public class JobInfo {

    /// <summary>
    /// Both lists are created here so every parser can Add without a null check; a file that yields
    /// nothing still returns empty lists rather than null.
    /// </summary>
    public JobInfo() {
      this.Attachments = new List<Attachment>();
      this.Recipients = new List<Recipient>();
    }

    public string LocalId { get; set; }

    public string CallerId { get; set; }

    public string UserId { get; set; }

    /// <summary>
    /// Each formatter fills this from a different field: trackingKey, user1, the message
    /// Message-Id, the scanner device name, uid, UniqueId or the Tag element.
    /// </summary>
    public string Tag { get; set; }

    public List<Attachment> Attachments { get; set; }

    public List<Recipient> Recipients { get; set; }
  }

  public class Notification {

    public string Id { get; set; }

    public NotificationType Type { get; set; }

    public NotificationFormat Format { get; set; }

    public NotificationWhen When { get; set; }

    public string Path { get; set; }

    public string Pattern { get; set; }
  }

  public enum NotificationFormat {

    Auto,

    Xml,

    Json,

    Txt,

    Gfi,
  }

  public enum NotificationType {

    None,

    File,

    Email,

    Application,
  }

  public enum NotificationWhen {

    Always,

    Error,

    Never,
  }

  /// <summary>
  /// The parsers set only DialNumber, so Name stays null for every recipient they build.
  /// </summary>
  public class Recipient {

    public string Name { get; set; }

    public string DialNumber { get; set; }
  }
}
namespace GartaRix.IM.Formatters
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Xml;
  using GartaRix.IM.Models;

  /// <summary>
  /// lexis nexis
  /// </summary>
  public class CtrlJobFormatter : IJobFormatter
  {
    #region Attribute
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FclJobFormatter));

    #endregion

    #region Enums


    #endregion

    #region Property

    public string Name
    {
      get { return "Lexis Nexis"; }
    }

    public string Type
    {
      get { return "CTL"; }
    }

    #endregion

    #region Public Method

    /// <summary>
    /// Both markers are matched case-sensitively anywhere in the text; a null text throws inside
    /// the try and ends up as false.
    /// </summary>
    public bool IsValidJobFile(string text)
    {
      try
      {
        if (text.Contains("recipientAddress:") && text.Contains("filename:"))
        {
          return true;
        }
      }
      catch
      {

      }

      return false;
    }

    /// <summary>
    /// Reads "key: value" lines and maps recipientAddress to a recipient, filename to an attachment
    /// and trackingKey to Tag; each key may repeat, and every repeat of recipientAddress or
    /// filename adds another entry.
    /// </summary>
    public JobInfo ParseJobFile(string JobFile)
    {
      var job = new JobInfo();

      using (var reader = new StreamReader(JobFile))
      {
        Dictionary<string, string[]> lines = new Dictionary<string, string[]>();
        string line;

        while ((line = reader.ReadLine()) != null)
        {
          if (line.Length == 0) continue;
          // The split count of 2 keeps colons inside the value, so "filename: C:\out\a.pdf" gives
          // "filename" and " C:\out\a.pdf", which Trim then cleans.
          var pos = line.Split(new[] { ':' }, 2);
          // Lines with no colon, such as stray text, give a single part and are skipped.
          if (pos.Length <= 1) continue;

          // Keys must match exactly, with no space before the colon and in the same case; any
          // other key is ignored.
          switch(pos[0])
          {
          case "userName": continue; // it's garbage
          case "recipientAddress":

            job.Recipients.Add(new Recipient { DialNumber = pos[1].Trim() });
            break;

          case "filename":

            var attachment = new Attachment();
            attachment.FileName = pos[1].Trim();

            //try make the path local if you can
            if(Path.GetDirectoryName(attachment.FileName).Length == 0)
            {
              attachment.FileName = Path.Combine(Path.GetDirectoryName(JobFile), attachment.FileName);
            }

            // Every attachment from this format is marked for deletion once the job is done.
            attachment.DeleteWhenDone = true;
            job.Attachments.Add(attachment);
            break;

          case "trackingKey":
            
            // use the last tracking key
            job.Tag = pos[1].Trim();
            break;

          }

        }
      }

      return job;
    }

    /// <summary>
    /// Writes no file and reports false; the same holds for CreateReceiveFile here.
    /// </summary>
    public bool CreateStatusFile(
      FaxJob job,
      Notification notify,
      string outputFile)
    {
      return false;
    }

    public bool CreateReceiveFile(
      Client.FaxReceive receive,
      string jobFile)
    {
      return false;
    }
    #endregion

  }

  /// <summary>
  /// right fax fax 
  /// </summary>
  public class FclJobFormatter : IJobFormatter
  {
    #region Attribute

    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FclJobFormatter));
    #endregion

    #region Enums 

    #endregion

    #region Property

    public string Name
    {
      get { return "RightFax FCL"; }
    }

    public string Type
    {
      get { return "FCL"; }
    }

    #endregion

    #region Public Method


    /// <summary>
    /// A single "{{begin}}" marker, compared ignoring case under the current culture, is enough to
    /// claim the file.
    /// </summary>
    public bool IsValidJobFile(string text)
    {
      try
      {
        if (text.Contains("{{begin}}", StringComparison.CurrentCultureIgnoreCase))
        {
          return true;
        }
      }
      catch
      {

      }

      return false;
    }

    /// <summary>
    /// Walks the file as blocks from {{begin}} to {{end}}; command lines fill the lines table keyed
    /// by command, and every other line is collected as text in section. At {{end}} a block with
    /// both fax and attach adds one recipient and one attachment, and a user1 command overwrites
    /// Tag, so the last block's user1 wins.
    /// </summary>
    public JobInfo ParseJobFile(string JobFile)
    {
      var job = new JobInfo();

      using (var reader = new StreamReader(JobFile))
      {
        Dictionary<string, string[]> lines = new Dictionary<string, string[]>();
        StringWriter section = null;
        string line;

        while ((line = reader.ReadLine()) != null)
        {
          // figure out including multiple pages
          if (line.StartsWith("{{") == true)
          {
            // For "{{fax 123}}" pos is 5 and the substring is "fax 123"; pos must exceed 2, so
            // "{{}}" or a line without "}}" falls through and is kept as text.
            int pos = line.IndexOf("}}");
            if (pos > 2)
            {
              line = line.Substring(2, pos - 2);
              if (_log.IsDebugEnabled == true) _log.Debug("parse: " + line);

              // Parts are split on single spaces, so parts[0] is the command and parts[1] its
              // first argument.
              var parts = line.Split(' ');
              if (parts.Length == 0) continue;

              switch (parts[0].ToLower())
              {
              case "begin":

                // Only the command table is reset; text collected since the previous end stays in
                // section and becomes part of this block's text.
                lines.Clear();
                break;

              case "end":


                // the text of the block is its attachment unless it names one
                if (section != null && !lines.ContainsKey("attach"))
                {
                  // When the block names no file, its text is written to a new temp file and
                  // recorded as if the block had said attach "path" delete. The quotes match the
                  // quoted form that is stripped below, and "delete" makes the temp file removed
                  // after the send.
                  section.Flush();
                  var tempFile = Path.GetTempFileName();
                  File.WriteAllText(tempFile, section.ToString());
                  lines.Add("attach", new string[] { "attach", "\"" + tempFile + "\"", "delete" });
                }
                section = null;

                // Reached only when the block had no commands and no text.
                if (lines.Count <= 0) continue;

                // A block missing either fax or attach adds nothing to the job.
                if (lines.ContainsKey("fax") && lines.ContainsKey("attach"))
                {
                  var fax = lines["fax"];
                  var attach = lines["attach"];

                  job.Recipients.Add(new Recipient
                  {
                    DialNumber = fax[1]
                  });

                  if (lines.ContainsKey("user1"))
                  {
                    var user = lines["user1"];
                    job.Tag = user[1];
                  }

                  job.Attachments.Add(new Attachment
                  {
                    FileName = attach[1].Replace("\"", ""),
                    DeleteWhenDone = attach.Length > 2 && string.Compare(attach[2], "delete", true) == 0
                  });

                }

                lines.Clear();
                break;

              case "attach":
              case "fax":
              case "notifyhost":
              case "user1":
              case "winsecid":
              case "font":
              case "lm":

                // A second line with the same command inside one block makes Add throw, and since
                // nothing here catches it, the exception leaves ParseJobFile.
                lines.Add(parts[0].ToLower(), parts);
                break;
              }

              // Recognised command lines that are not in the list above are dropped and never
              // become text.
              continue;
            }
          }

          // The writer is created on the first text line, so a block with no text keeps section
          // null and needs an attach command to be sent.
          if (section == null) section = new StringWriter();
          section.WriteLine(line);
        }
      }

      return job;
    }


    public bool CreateStatusFile(
      FaxJob job,
      Notification notify,
      string outputFile)
    {
      return false;
    }

    public bool CreateReceiveFile(
      Client.FaxReceive receive,
      string jobFile)
    {
      return false;
    }
    #endregion

  }

  /// <summary>
  /// email/smtp 
  /// </summary>
  public class EmlJobFormatter : IJobFormatter
  {
    #region Attribute

    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(EmlJobFormatter));
    #endregion

    #region Enums 

    #endregion

    #region Property

    public string Name
    {
      get { return "Email/SMTP"; }
    }

    public string Type
    {
      get { return "EML"; }
    }

    #endregion

    #region Public Method


    /// <summary>
    /// The x-sender and x-receiver markers are case-sensitive, while from, to and subject are
    /// matched ignoring case.
    /// </summary>
    public bool IsValidJobFile(string text)
    {
      try
      {
        if (
          text.Contains("x-sender:")
          && text.Contains("x-receiver:")
          && text.Contains("from:", StringComparison.InvariantCultureIgnoreCase)
          && text.Contains("to:", StringComparison.InvariantCultureIgnoreCase)
          && text.Contains("subject:", StringComparison.InvariantCultureIgnoreCase)
          )
        {
          return true;
        }
      }
      catch
      {

      }

      return false;
    }

    /// <summary>
    /// Returns null unless at least one recipient and one attachment were found, and also when
    /// anything throws while reading or saving.
    /// </summary>
    public JobInfo ParseJobFile(string JobFile)
    {
      var job = new JobInfo();

      try
      {
        var eml = new MsgReader.Mime.Message(File.ReadAllBytes(JobFile));
        if (eml.Headers != null && eml.Headers.To != null)
        {
          foreach (var address in eml.Headers.To)
          {
            _log.Info("to: " + address.Address);
            // Only the part before '@' is kept as the number, so "123@host" dials "123".
            job.Recipients.Add(new Recipient { DialNumber = address.Address.Split('@')[0] });
          }
        }
        // The subject is only logged and is not copied into the job.
        _log.Info("subject: " + eml.Headers.Subject);
        job.Tag = eml.Headers.MessageId;

        if (eml.Attachments != null)
        {
          foreach (var attachment in eml.Attachments)
          {
            _log.Info("content-type: " + attachment.ContentType);
            // Only the file-name part of the attachment's name is kept and saved next to the job
            // file; two attachments with the same name go to the same path.
            var fileName = Path.Combine(Path.GetDirectoryName(JobFile), Path.GetFileName(attachment.FileName));
            attachment.Save(new FileInfo(fileName));
            job.Attachments.Add(new Attachment { FileName = fileName, DeleteWhenDone = true });
          }
        }

        if (eml.TextBody != null)
        {
          // The text body is decoded as UTF-8 for the log only and is not sent.
          _log.Info("body: " + Encoding.UTF8.GetString(eml.TextBody.Body));
        }

        if (eml.HtmlBody != null)
        {
          _log.Info("html body: true");
        }

        if (job.Recipients.Count > 0 && job.Attachments.Count > 0) return job;
      }
      catch (Exception ex)
      {
        _log.Error("eml parse failed: " + ex.Message);
      }


      return null;
    }

    public bool CreateStatusFile(
      FaxJob job,
      Notification notify,
      string outputFile)
    {
      return false;
    }

    public bool CreateReceiveFile(
      Client.FaxReceive receive,
      string jobFile)
    {
      return false;
    }
    #endregion

  }

  /// <summary>
  /// fujitsu netmanger
  /// </summary>
  public class NxmJobFormatter : IJobFormatter
  {
    #region Attribute
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(NxmJobFormatter));
    #endregion

    #region Enums 
    #endregion

    #region Property

    public string Name
    {
      get { return "Fujitsu NxManager"; }
    }

    public string Type
    {
      get { return "NXM"; }
    }

    #endregion

    #region Public Method

    public bool IsValidJobFile(string text)
    {
      try
      {
        // All four markers must be present; the two name attribute checks ignore case.
        if ( text.Contains("<root>")
          && text.Contains("<page>") 
          && text.Contains("name=\"Full Path", StringComparison.InvariantCultureIgnoreCase)
          && text.Contains("name=\"Fax Number", StringComparison.InvariantCultureIgnoreCase))
        {
          return true;
        }
      }
      catch
      {

      }
      
        return false;
    }

    /// <summary>
    /// Reads the first page element under the root and chooses a field from each child's name
    /// attribute. Returns null only when there is no page; other failures are logged and the partly
    /// filled job is returned.
    /// </summary>
    public JobInfo ParseJobFile(string JobFile)
    {
      var job = new JobInfo();

      try
      {
        XmlDocument doc = new System.Xml.XmlDocument();
        doc.Load(JobFile);

        // The path is relative to the root element, so only page elements directly under it are
        // found.
        var pages = doc.DocumentElement.SelectNodes("page");
        if( pages == null || pages.Count < 1)
        {
          _log.Error("no page data found");
          return null;
        }

        foreach( XmlElement item in pages[0].ChildNodes)
        {

          var attrName = item.GetAttribute("name");

          if(attrName.Equals("Full Path", StringComparison.InvariantCultureIgnoreCase))
          {
            job.Attachments.Add(new Attachment
            {
              FileName = item.GetAttribute("value"),
              DeleteWhenDone = true,
            });
          }
          else if (attrName.StartsWith("Fax Number", StringComparison.InvariantCultureIgnoreCase))
          {
            job.Recipients.Add(new Recipient
            {
              DialNumber = item.GetAttribute("value")
            });
          }
          else if (attrName.Equals("Scanner device name", StringComparison.InvariantCultureIgnoreCase))
          {
            job.Tag = item.GetAttribute("value");
          }
          
        }
      }
      catch (Exception ex)
      {
        _log.Error("parse job failure: " + ex.Message);
      }

      return job;
    }

    public bool CreateStatusFile(
     FaxJob job,
     Notification notify,
     string outputFile)
    {
      return false;
    }

    public bool CreateReceiveFile(
      Client.FaxReceive receive,
      string jobFile)
    {
      return false;
    }
    #endregion

  }

  /// <summary>
  /// gfi faxmaker job forammter
  /// </summary>
  public class GfiJobFormatter : IJobFormatter
  {
    #region Attribute

    /// <summary>
    /// Template for the status file; CreateStatusFile fills the placeholders, and {description} is
    /// inserted without escaping so the description text may carry its own markup.
    /// </summary>
    private const string FaxStatusXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><faxmakerstatus><fax><errorcode>{errorcode}</errorcode><description>{description}</description><uid>{uid}</uid><faxfile>{faxfile}</faxfile><recipient>{recipient}</recipient></fax></faxmakerstatus>";

    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(XmlJobFormatter));
    #endregion

    #region Enums 

    #endregion

    #region Property

    public string Name
    {
      get { return "GFI FaxMaker"; }
    }

    public string Type
    {
      get { return "FaxMaker"; }
    }

    #endregion

    #region Public Method


    /// <summary>
    /// All three markers are matched case-sensitively.
    /// </summary>
    public bool IsValidJobFile(string text)
    {
      try
      {
        if(text.Contains("<faxmakerdata>")
          && text.Contains("<attachment")
          && text.Contains("<faxnumber>"))
        {
          return true;
        }
      }
      catch
      {

      }

      return false;
    }

    /// <summary>
    /// Takes attachment paths from fields/attachment, Tag from fields/uid, and numbers from
    /// recipients/fax/recipient/faxnumber. A file whose root is not faxmakerdata returns an empty
    /// job, and parse errors are logged and return whatever was gathered.
    /// </summary>
    public JobInfo ParseJobFile(string JobFile)
    {
      
      JobInfo output = new JobInfo();

      try
      {
        XmlDocument doc = new System.Xml.XmlDocument();
        doc.Load(JobFile);

        if(doc.DocumentElement.Name == "faxmakerdata")
        {
          // attachment
          var attachments = doc.DocumentElement.SelectNodes("fields/attachment");
          if(attachments == null)
          {
            _log.Error("attchment missing");
            return null;
          }

          foreach(System.Xml.XmlNode attachment in attachments)
          {
            output.Attachments.Add(new Attachment
            {
              FileName = attachment.InnerText,
              DeleteWhenDone = true,
            });
          }

          // tag
          var tag = (XmlElement) doc.DocumentElement.SelectSingleNode("fields/uid");
          if(tag != null)
          {
            output.Tag = tag.InnerText;
          }

          // recipients
          var recipients = doc.DocumentElement.SelectNodes("recipients/fax/recipient");
          foreach(var t in recipients)
          {
            var recipient = ((XmlNode)(t)).SelectSingleNode("faxnumber");
            if(recipient != null)
            {
              output.Recipients.Add(new Recipient
              {
                DialNumber = recipient.InnerText
              });
            }

          }


        }
      }
      catch (Exception ex)
      {
        _log.Error("parse file error: " + ex.Message);
      }

      return output;
    }

    /// <summary>
    /// Builds the status from the template, fills a description from a per-result text file in the
    /// script folder, then parses the whole document before saving; any failure, including a
    /// missing text file, is logged and returns false.
    /// </summary>
    public bool CreateStatusFile(
      FaxJob job,
      Notification notify,
      string outputFile)
    {
      try
      {
        StringBuilder data = new StringBuilder(FaxStatusXml);
        // The result is written as the enum's number, not its name.
        data.Replace("{errorcode}", ((int)job.Status.FaxResult).ToString());
        data.Replace("{recipient}", System.Security.SecurityElement.Escape(job.DialNumber));
        data.Replace("{uid}", System.Security.SecurityElement.Escape(job.Tag));
        data.Replace("{faxfile}", System.Security.SecurityElement.Escape(job.FileName));

        // faxmaker.ok is used only for Success; every other result reads faxmaker.err, read as
        // ASCII.
        StringBuilder desc = new StringBuilder(File.ReadAllText(Path.Combine(Configuration.ScriptPath,
          (job.Status.FaxResult == Client.FaxResult.Success) 
          ? "faxmaker.ok" : "faxmaker.err"), Encoding.ASCII));

        // The missing completion time is stored back on the job's status, so later readers see the
        // same time written here.
        if (job.Status.CompletedOn.HasValue == false) job.Status.CompletedOn = DateTime.Now;
        desc.Replace("{number}", System.Security.SecurityElement.Escape(job.DialNumber));
        desc.Replace("{date}", job.Status.CompletedOn.Value.ToString("f"));
        // Seconds become minutes and seconds, so a ConnectTime of 125 gives "02:05".
        desc.Replace("{duration}", string.Format("{0:d2}:{1:d2}", job.Status.ConnectTime/60, job.Status.ConnectTime % 60));
        desc.Replace("{speed}", job.Status.ConnectSpeed.ToString());
        desc.Replace("{remoteid}", System.Security.SecurityElement.Escape(job.Status.RemoteId));
        desc.Replace("{pages}", job.Status.PagesDelivered.ToString());
        desc.Replace("{timestamp}", DateTime.Now.ToString("f"));
        desc.Replace("{status}", job.Status.FaxResult.ToString());
        desc.Replace("{jobid}", job.Status.JobId.ToString());
        desc.Replace("{tag}", System.Security.SecurityElement.Escape(job.Tag));
        // Retries, line number and resolution are written as fixed values for every job.
        desc.Replace("{retries}", "0");
        desc.Replace("{linenumber}", "1");
        desc.Replace("{resolution}", "Fine");

        // embed desc into xml
        data.Replace("{description}", desc.ToString());

        // Parsing before saving means only a well-formed document reaches outputFile, and
        // PreserveWhitespace keeps the description's spacing as written.
        XmlDocument doc = new XmlDocument();
        doc.PreserveWhitespace = true;
        doc.LoadXml(data.ToString());
        doc.Save(outputFile);


      }
      catch (Exception ex)
      {
        _log.Error("status file error: " + ex.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Serializes the receive data as text and overwrites jobFile.
    /// </summary>
    public bool CreateReceiveFile(
      Client.FaxReceive receive,
      string jobFile)
    {
      try
      {
        File.WriteAllText(jobFile, DataSerializer.Serialize(receive));
      }
      catch( Exception ex)
      {
        _log.Error("receive file error: " + ex.Message);
        return false;
      }

      return true;
    }
    #endregion

  }


  /// <summary>
  /// next gen format
  /// </summary>
  public class NextGenFormatter : IJobFormatter
  {
    #region Attribute

    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FclJobFormatter));
    #endregion

    #region Enums 

    #endregion

    #region Property

    public string Name
    {
      get { return "NextGen"; }
    }

    public string Type
    {
      get { return "FMI"; }
    }

    #endregion

    #region Public Method


    /// <summary>
    /// All four markers are case-sensitive.
    /// </summary>
    public bool IsValidJobFile(string text)
    {
      try
      {
        if (
          text.Contains("[Fax]")  
          && text.Contains("UniqueId")
          && text.Contains("[To]")
          && text.Contains("FaxNumber")
          )
        {
          return true;
        }
      }
      catch
      {

      }

      return false;
    }

    /// <summary>
    /// Treats the file as flat key=value lines and ignores section headers, so a key counts
    /// whichever section holds it. UniqueId sets Tag, with the last one winning, FaxNumber adds a
    /// recipient, and FileType pdf adds the attachment.
    /// </summary>
    public JobInfo ParseJobFile(string JobFile)
    {
      var job = new JobInfo();

      using (var reader = new StreamReader(JobFile))
      {
        Dictionary<string, string[]> lines = new Dictionary<string, string[]>();
        string line;

        var section = string.Empty;
        while ((line = reader.ReadLine()) != null)
        {
          if (line.Length == 0) continue;

          // just flatten the file since file is simple.
          switch (line[0])
          {
          case '[': line.Trim(); break; // section title
          default:
            // "FaxNumber=123" splits into two parts; a value that itself contains '=' gives more
            // than two parts and the line is skipped.
            var param = line.Split('=');
            if (param.Length != 2) continue;

            switch(param[0].Trim().ToLower())
            {
            case "uniqueid":

              job.Tag = param[1].Trim();
              break;

            case "filetype":

              // The continue moves to the next line, so a non-pdf FileType adds no attachment.
              if (string.Compare(param[1].Trim(), "pdf", true) != 0) continue;

              job.Attachments.Add(new Attachment
              {
                FileName = Path.ChangeExtension(JobFile, ".pdf"),
                DeleteWhenDone = true,
              });
              break;

            case "faxnumber":

              job.Recipients.Add(new Recipient { DialNumber = param[1].Trim() });
              break;


            }

            break;

          }

        }
      }

      return job;
    }

    public bool CreateStatusFile(
     FaxJob job,
     Notification notify,
     string outputFile)
    {
      return false;
    }

    public bool CreateReceiveFile(
     Client.FaxReceive receive,
     string jobFile)
    {
      return false;
    }
    #endregion

  }

  /// <summary>
  /// xml job formatter 
  /// </summary>
  public class XmlJobFormatter : IJobFormatter
  {
    #region Attribute

    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(XmlJobFormatter));
    #endregion

    #region Enums 

    #endregion

    #region Property

    public string Name
    {
      get { return "gartaRix XML"; }
    }

    public string Type
    {
      get { return "XML"; }
    }

    #endregion

    #region Public Method

    /// <summary>
    /// The three markers are case-sensitive, and "&lt;Attachment" has no closing bracket so
    /// attributes may follow.
    /// </summary>
    public bool IsValidJobFile(string text)
    {
      try
      {
        if (text.Contains("<FaxJob>")
          && text.Contains("<Recipient>")
          && text.Contains("<Attachment"))
        {
          return true;
        }
      }
      catch
      {

      }

      return false;
    }

    /// <summary>
    /// Reads a FaxJob root with one Attachment and optional LocalId, CallerId, Tag and recipients.
    /// Returns null only when Attachment is missing; a different root gives an empty job, and parse
    /// errors are logged and return the partial job.
    /// </summary>
    public JobInfo ParseJobFile(string JobFile)
    {

      JobInfo output = new JobInfo();

      try
      {

        XmlDocument doc = new XmlDocument();
        doc.Load(JobFile);

        if (doc.DocumentElement.Name == "FaxJob")
        {

          var attachment = (XmlElement)doc.DocumentElement.SelectSingleNode("Attachment");
          if (attachment == null)
          {
            _log.Error("attchment missing");
            return null;
          }

          // Deletion needs the attribute to be exactly "1", so deleteWhenDone="true" leaves the
          // file in place.
          output.Attachments.Add(new Attachment { FileName = attachment.InnerText, DeleteWhenDone = (attachment.GetAttribute("deleteWhenDone") == "1") });

          // get the optionals; this should validate against the XSD
          attachment = (XmlElement)doc.DocumentElement.SelectSingleNode("LocalId");
          if (attachment != null) output.LocalId = attachment.InnerText;

          attachment = (XmlElement)doc.DocumentElement.SelectSingleNode("CallerId");
          if (attachment != null) output.CallerId = attachment.InnerText;

          attachment = (XmlElement)doc.DocumentElement.SelectSingleNode("Tag");
          if (attachment != null) output.Tag = attachment.InnerText;

          // A single direct Recipient element takes precedence; the Recipients/Recipient list is
          // read only when it is absent.
          attachment = (XmlElement)doc.DocumentElement.SelectSingleNode("Recipient");
          if (attachment != null)
          {
            output.Recipients.Add(new Recipient { DialNumber = attachment.InnerText });
          }
          else
          {
            var recipients = doc.DocumentElement.SelectNodes("Recipients/Recipient");
            foreach (XmlNode item in recipients)
            {
              output.Recipients.Add(new Recipient { DialNumber = item.InnerText });
            }

          }
        }
      }
      catch (Exception ex)
      {
        _log.Error("parse file error: " + ex.Message);
      }

      return output;
    }

    /// <summary>
    /// Writes the serialized job status to outputFile; the notification settings are not read here.
    /// </summary>
    public bool CreateStatusFile(
      FaxJob job,
      Notification notify,
      string outputFile)
    {
      try
      {
        File.WriteAllText(outputFile, DataSerializer.Serialize(job.Status));
      }
      catch( Exception ex)
      {
        _log.Error("status file erorr: " + ex.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Same as the status file: the serialized receive data overwrites jobFile, and failures are
    /// logged and return false.
    /// </summary>
    public bool CreateReceiveFile(
     Client.FaxReceive receive,
     string jobFile)
    {
      try
      {
        File.WriteAllText(jobFile, DataSerializer.Serialize(receive));
      }
      catch (Exception ex)
      {
        _log.Error("receive file error: " + ex.Message);
        return false;
      }

      return true;
    }
    #endregion

  }

}
