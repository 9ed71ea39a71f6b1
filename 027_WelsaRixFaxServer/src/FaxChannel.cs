using WelsaRix.Common;

namespace WelsaRix.FaxServer
{
    /// <summary>
    /// A channel of the fax driver. Its settings go to the driver on Commit and are read back on
    /// Update; the driver's state changes are raised through ChannelStatusEvent.
    /// </summary>
    public class FaxChannel
    {
        public ChannelStatusEvent ChannelStatusEvent;

        private readonly FaxDriver _faxDriver;
        private readonly int _channel;
        private readonly StatusCallback _statusCb;
        private ChannelInfo _info;

        public FaxChannel(FaxDriver faxDriver, int channel)
        {
            _faxDriver = faxDriver;
            _channel = channel;
            _statusCb = new StatusCallback(StatusChanged);
        }

        public bool Enabled { get { return _info.Enabled != 0; } set { _info.Enabled = value ? 1 : 0; } }
        public bool SendEnabled { get { return _info.SendEnabled != 0; } set { _info.SendEnabled = value ? 1 : 0; } }
        public bool ReceiveEnabled { get { return _info.ReceiveEnabled != 0; } set { _info.ReceiveEnabled = value ? 1 : 0; } }
        public GreetingTypes GreetingType { get { return _info.GreetingType; } set { _info.GreetingType = value; } }
        public FaxReceiveFormats FaxReceiveFormat { get { return _info.FaxReceiveFormat; } set { _info.FaxReceiveFormat = value; } }
        public int DialTimeout { get { return _info.DialTimeout; } set { _info.DialTimeout = value; } }

        /// <summary>
        /// Reads the channel's settings from the driver; false when the driver keeps none.
        /// </summary>
        public bool Update()
        {
            return _faxDriver.GetChannelInfo(_channel, ref _info) != 0;
        }

        public bool Commit()
        {
            return _faxDriver.SetChannelInfo(_channel, _info, _statusCb) != 0;
        }

        private void StatusChanged(ChannelStatusInfo status)
        {
            ChannelStatusEvent handler = ChannelStatusEvent;
            if (handler != null)
            {
                handler(new ChannelStatusEventArgs
                {
                    Channel = _channel,
                    State = status.State,
                    CurrentPage = status.CurrentPage,
                    ConnectTime = status.ConnectTime,
                    ConnectSpeed = status.ConnectSpeed,
                    RemoteId = status.RemoteId,
                    Tag = status.Tag
                });
            }
        }
    }
}
