/*
 * Sets out a fax service connection: starting and stopping, endpoint and credentials, sending
 * faxes and querying status, and fetching unread received faxes.
 */
namespace GartaRix.IM {
  using GartaRix.Client;

  public interface ISchedulerTransport
  {
    #region Public Method

    bool Start();
    void Stop();

    void SetServiceUrl(string url);
    void SetCredentials(string user, string password);

    FaxAccount GetFaxAccount();
    FaxStatus SendFax(FaxSend fax);
    FaxStatus SendFax(string dialNumber, string file, string localId, string callerId, string tag, string tz);
    FaxStatus GetFaxStatus(string id);

    int GetUnreadFaxCount();
    System.Collections.Generic.List<FaxReceive> GetUnreadFaxList(int count);
    FaxReceive GetFax(string id);
    bool MarkFaxReceived(string id);

    #endregion


  }

  /// <summary>
  /// The values are set explicitly, so Send stays 0 and Receive stays 1 wherever the integer form
  /// is used.
  /// </summary>
  public enum QueueType : int
  {
    Send = 0,

    Receive = 1
  }
}
