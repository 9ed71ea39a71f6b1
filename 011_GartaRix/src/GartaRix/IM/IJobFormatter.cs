/*
 * Defines one job-file format: checking and parsing job files into JobInfo, and writing status
 * files for sent jobs and receive files for incoming faxes.
 */
namespace GartaRix.IM
{
  using GartaRix.IM.Models;
  using GartaRix.Client;

  public interface IJobFormatter
  {
    #region Property 

    string Name { get;  }
    string Type { get; }
    #endregion

    #region Public Method

    bool IsValidJobFile(string JobFile);

    JobInfo ParseJobFile(string text);

    bool CreateStatusFile(
      FaxJob job,
      Notification notify,
      string outputFile);

    bool CreateReceiveFile(
      FaxReceive receive,
      string jobFile);

    #endregion


  }
}
