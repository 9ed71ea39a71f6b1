/*
 * Runs the fax server with its cloud driver against a FaxServiceProcess that is started once for
 * the class, and checks both directions end to end. The Started fixture writes the config that
 * points the driver at the service, subscribes to the send and receive events, starts the server
 * and enables each channel. The events push into blocking queues, and the tests drain those queues
 * with a timeout. A send returns at once and its outcome arrives later through the send event,
 * while a receive is set off by putting a TIFF into the service's inbox folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using BitMiracle.LibTiff.Classic;
using Module.Tests;
using WelsaRix.Common;
using WelsaRix.FaxServer;
using Xunit;

namespace Connector.Tests
{
    /// <summary>
    /// 027's FaxServer with the cloud driver (010) against the fax-service stand-in, as the fax
    /// connector starts it: send a TIFF and get its status through the send event, receive a TIFF
    /// through the receive event.
    /// </summary>
    public class FaxServerTests : IClassFixture<FaxServerTests.Started>
    {
        /// <summary>
        /// Holds what the receive handler read from the incoming TIFF: the row count and vertical
        /// resolution are read while the handler runs, so the test thread only compares plain
        /// values.
        /// </summary>
        public class Received
        {
            public FaxReceiveEventArgs Args;
            public int Rows;
            public float YResolution;
        }

        /// <summary>
        /// Both tests share this through IClassFixture, so they share the queues too, and each test
        /// takes the one event it caused.
        /// </summary>
        public sealed class Started : IDisposable
        {
            public readonly FaxServiceProcess Service = new FaxServiceProcess();
            public readonly FaxServer Server;
            public readonly BlockingCollection<FaxSendEventArgs> Sent = new BlockingCollection<FaxSendEventArgs>();
            public readonly BlockingCollection<Received> Receives = new BlockingCollection<Received>();
            public readonly bool IsStarted;

            private readonly string _config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gartarix.config");

            public Started()
            {
                // Written before the server is created, so the config is in place whenever the
                // driver reads it; the port in the URL is the one the service process reported.
                File.WriteAllText(_config, "<gartarix><service url=\"" + Service.ServiceUrl + "\" apikey=\"YOURAPIKEYHERE\" /></gartarix>");
                Server = new FaxServer(FaxDriverType.GartaRix);
                Server.FaxSendEvent += e => Sent.Add(e);
                Server.FaxReceiveEvent += e =>
                {
                    using (Tiff tiff = Tiff.Open(e.ReceiveFile, "r"))
                    {
                        Receives.Add(new Received
                        {
                            Args = e,
                            Rows = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt(),
                            YResolution = tiff.GetField(TiffTag.YRESOLUTION)[0].ToFloat()
                        });
                    }
                    return true;
                };
                IsStarted = Server.Start();
                // Channels are enabled and committed after Start; the first test expects two of
                // them listed here.
                foreach (FaxChannel channel in Server.FaxChannels)
                {
                    channel.Enabled = channel.SendEnabled = channel.ReceiveEnabled = true;
                    channel.Commit();
                }
            }

            public void Dispose()
            {
                Server.Stop();
                Service.Dispose();
                File.Delete(_config);
            }
        }

        private readonly Started _started;

        public FaxServerTests(Started started)
        {
            _started = started;
        }

        [Fact]
        public void SentTiffReportsItsStatusThroughTheSendEvent()
        {
            Assert.True(_started.IsStarted);
            Assert.Equal(2, _started.Server.FaxChannels.Count);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif");
            Tiffs.Write(file, 2, 196);
            string tag = Guid.NewGuid().ToString();
            FaxJob job = new FaxJob { DialNumber = "+15550100555", SendFile = file, LocalId = "connector test", Tag = tag };
            try
            {
                Assert.Equal(FaxResult.Success, _started.Server.SendFax(ref job, false));

                FaxSendEventArgs sent;
                Assert.True(_started.Sent.TryTake(out sent, TimeSpan.FromSeconds(45)), "no send event");
                Assert.Equal(FaxResult.Success, sent.FaxResult);
                // The two pages written above come back as PagesDelivered, and the tag set on the
                // job comes back unchanged.
                Assert.Equal(2, sent.PagesDelivered);
                Assert.Equal(tag, sent.Tag);
                Assert.Equal(0, _started.Server.ActiveChannels);

                // a send that waits for its end is told how the call ended
                job = new FaxJob { DialNumber = FaxServiceProcess.BusyNumber, SendFile = file, LocalId = "connector test" };
                // Compared through a cast from the client library's enum, so this holds only while
                // both enums give LineBusy the same number.
                Assert.Equal((FaxResult)GartaRix.Client.FaxResult.LineBusy, _started.Server.SendFax(ref job, true));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TiffInTheInboxReachesTheReceiveEventInFineResolution()
        {
            Assert.True(_started.IsStarted);

            // The file name without its extension becomes the calling number asserted below.
            string file = Path.Combine(Path.GetTempPath(), "15550100999.tif");
            Tiffs.Write(file, 1, 98);
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddSeconds(-5));
            // The file is written under the temp folder and then moved, so the inbox never sees it
            // half written; the service folder is also under the temp path.
            File.Move(file, Path.Combine(_started.Service.Inbox, "15550100999.tif"));

            Received received;
            Assert.True(_started.Receives.TryTake(out received, TimeSpan.FromSeconds(45)), "no receive event");
            Assert.Equal(FaxResult.Success, received.Args.FaxResult);
            Assert.Equal("15550100999", received.Args.CallingNumber);
            Assert.Equal("+15550100100", received.Args.CalledNumber);
            Assert.Equal(1, received.Args.PagesReceived);
            // a standard resolution fax comes to the handler with each row twice, at fine resolution
            Assert.Equal(400, received.Rows);
            Assert.Equal(196f, received.YResolution);
        }
    }
}
