using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GartaRix.Common
{
    public delegate void BroadcastEvent(UdpBroadcastEventArgs e);

    /// <summary>
    /// Sends UDP datagrams, by default to the limited broadcast address, and listens on one port on
    /// a background thread, raising ReceiveEvent per datagram.
    /// </summary>
    public class UdpBroadcaster : IDisposable
    {
        private const int DefaultPort = (int) BroadcastPort.Fax;

        private UdpClient _listener;
        private IPAddress _broadcast;
        private IPEndPoint _broadcastDest;
        private int _port = DefaultPort;
        private Socket _socket;
        private bool _running;
        /// <summary>
        /// Public field, null unless a caller sets it.
        /// </summary>
        public List<IPEndPoint> ForwardList;
        private BroadcastEvent _broadcastEvent;

        public BroadcastEvent ReceiveEvent
        {
            get { return _broadcastEvent; }
            set { _broadcastEvent = value; }
        }

        public bool IsRunning
        {
            get { return _running; }
        }

        /// <summary>
        /// Create a UDP Broadcaster
        /// </summary>
        public UdpBroadcaster()
        {
            _broadcast = IPAddress.Broadcast;
            _broadcastDest = new IPEndPoint(_broadcast, _port);
        }

        /// <summary>
        /// Create a UDP Broadcaster
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        public UdpBroadcaster(IPAddress address, int port)
        {
            _broadcast = address;
            _port = port;
            _broadcastDest = new IPEndPoint(address, port);
        }

        /// <summary>
        /// Perform dispose
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_socket != null)
                    _socket.Dispose();
                StopListener();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Start listener thread
        /// </summary>
        /// <returns></returns>
        public bool StartListener()
        {
            if (_running)
                return false;
            // Start the listener thread
            Thread thread = new Thread(this.ListenerThread);
            thread.IsBackground = true;
            thread.Start();
            return _running = true;
        }

        /// <summary>
        /// Stop the listener thread
        /// </summary>
        public void StopListener()
        {
            // Stop the listener thread
            try
            {
                if (_listener != null)
                {
                    _listener.Close();
                    _listener = null;
                }
            }
            catch
            {
            }
            _running = false;
        }

        private void ListenerThread()
        {
            UdpClient listener = null;
            try
            {
                IPEndPoint listenerEndPoint = new IPEndPoint(IPAddress.Any, _port);
                // Binds the port before ReuseAddress is set, so the option applies only after the
                // bind has already happened.
                _listener = listener = new UdpClient(_port);
                _listener.EnableBroadcast = true;
                _listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                while (true)
                {
                    // Blocks until a datagram arrives; listenerEndPoint is overwritten with the
                    // sender's address.
                    byte[] data = _listener.Receive(ref listenerEndPoint);

                    // Handlers run on the listener thread; an exception from one is dropped and
                    // listening goes on. A failing socket ends the loop and clears IsRunning.
                    if (_broadcastEvent != null)
                    {
                        UdpBroadcastEventArgs args = new UdpBroadcastEventArgs();
                        args.Data = data;
                        args.EndPoint = listenerEndPoint;
                        try
                        {
                            _broadcastEvent.Invoke(args);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
                if (_listener == listener)
                    StopListener();
            }
        }

        /// <summary>
        /// Send a broadcast event
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Send(byte[] data)
        {
            return Send(data, _broadcastDest);
        }

        /// <summary>
        /// Send to specific endpoint
        /// </summary>
        /// <param name="data"></param>
        /// <param name="ep"></param>
        /// <returns></returns>
        public bool Send(byte[] data, IPEndPoint ep)
        {
            try
            {
                if (_socket == null)
                {
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    _socket.EnableBroadcast = true;
                }
                _socket.SendTo(data, ep);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Get the broadcast addres based on the passed IP address/CIDR. ex "192.168.1.12/16"
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static IPAddress ParseBroadcastAddress(string address)
        {
            if (address.Contains("/"))
            {
                string[] parts = address.Split('/');
                return ParseBroadcastAddress(parts[0], int.Parse(parts[1]));
            }
            else
                return IPAddress.Parse(address);
        }

        /// <summary>
        /// Get the broadcast address based on an IP address/bits
        /// </summary>
        /// <param name="address"></param>
        /// <param name="bits"></param>
        /// <returns></returns>
        public static IPAddress ParseBroadcastAddress(string address, int bits)
        {
            uint mask = (uint)(0xFFFFFFFFUL >> (32 - bits)); // 64-bit shift, so /0 gives an empty mask
            byte[] testAddressBytes = IPAddress.Parse(address).GetAddressBytes();
            UInt32 testAddressInt = (UInt32)((testAddressBytes[3] << 24) | (testAddressBytes[2] << 16) | (testAddressBytes[1] << 8) | testAddressBytes[0]);
            return new IPAddress(testAddressInt | ~mask);
        }
    }
}
