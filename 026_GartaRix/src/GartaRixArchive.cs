/*
 * Holds one archived fax transaction as plain get/set properties, each backed by its own field,
 * covering the job, its outcome, line details and receive time. Nothing is validated or converted.
 * The parameterless constructor leaves every field at its type default, so numbers read as zero,
 * strings as null and ReceivedOn as the default DateTime until a caller sets them.
 */
using System;

namespace GartaRix
{
    public class GartaRixArchive
    {
        GartaRixArchiveType _type;
        string _account;
        Guid _guid;
        int _result;
        int _resultCode;
        int _pagesReceived;
        int _connectTime;
        int _connectSpeed;
        string _remoteId;
        string _calledNumber;
        string _callingNumber;
        DateTime _receivedOn;

        public GartaRixArchive()
        {
        }

        public GartaRixArchiveType ArchiveType { get { return _type; } set { _type = value; } }
        public string Account { get { return _account; } set { _account = value; } }
        public Guid FaxJobId { get { return _guid; } set { _guid = value; } }
        public int FaxResult { get { return _result; } set { _result = value; } }
        public int FaxResultCode { get { return _resultCode; } set { _resultCode = value; } }
        public int PagesReceived { get { return _pagesReceived; } set { _pagesReceived = value; } }
        public int ConnectTime { get { return _connectTime; } set { _connectTime = value; } }
        public int ConnectSpeed { get { return _connectSpeed; } set { _connectSpeed = value; } }
        public string RemoteId { get { return _remoteId; } set { _remoteId = value; } }
        public string CalledNumber { get { return _calledNumber; } set { _calledNumber = value; } }
        public string CallingNumber { get { return _callingNumber; } set { _callingNumber = value; } }
        public DateTime ReceivedOn { get { return _receivedOn; } set { _receivedOn = value; } }
    }
}
