/*
 * xUnit tests for the Tcp and Udp wrappers over loopback sockets. A TcpListener on a system-chosen
 * port plays the remote end, and the ExportTcp client's events are turned into strings queued in a
 * BlockingCollection. Next takes one with a five-second timeout, so each test asserts the exact
 * order of connect, sending, recv, error and disconnect events.
 */
namespace Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Item;
    using Xunit;

    /// <summary>
    /// Supplies the "EXPORTXX" prefix that the replies below use to reach the wrapper's
    /// export-packet handling.
    /// </summary>
    public sealed class ExportTcp : Tcp
    {
        public override string ExportCommand
        {
            get { return "EXPORTXX"; }
        }
    }

    public sealed class NetTests : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly ExportTcp tcp = new ExportTcp();
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        private TcpClient peer;

        public NetTests()
        {
            this.listener.Start();
            this.tcp.NotifyConnect += (a, p) => this.events.Add("connect " + a + ":" + p);
            this.tcp.NotifyDisconnect += (a, p) => this.events.Add("disconnect " + a + ":" + p);
            this.tcp.NotifyRecving += (d, l) => this.events.Add("recv " + Encoding.UTF8.GetString(d, 0, l));
            this.tcp.NotifySending += (m, s) => this.events.Add("sending " + m + "|" + s);
            this.tcp.NotifyError += (m, s) => this.events.Add("error");
        }

        public void Dispose()
        {
            this.tcp.Dispose();
            this.listener.Stop();
        }

        [Fact]
        public void TcpConnectsSendsReceivesAndDisconnects()
        {
            int port = this.Open();
            Assert.Equal("connect 127.0.0.1:" + port, this.Next());

            // Sending raises a sending event with an empty second argument, and the peer must
            // receive all 12 bytes unchanged.
            this.tcp.Send("HELLO WORLD\r");
            Assert.Equal("sending HELLO WORLD\r|", this.Next());
            var got = new byte[12];
            Assert.Equal(12, this.peer.GetStream().Read(got, 0, 12));
            Assert.Equal("HELLO WORLD\r", Encoding.UTF8.GetString(got));

            // Status lines and the export acknowledgement each arrive as one recv event. An export
            // line with a non-numeric length field, one missing a field, and 2048 bytes with no
            // carriage return each raise error. The well-formed line sent afterward must still
            // arrive, so reception recovers after each error.
            this.Reply("STATUS ONE\r");
            Assert.Equal("recv STATUS ONE\r", this.Next());
            this.Reply("EXPORTXX ACK\r");
            Assert.Equal("recv EXPORTXX ACK\r", this.Next());
            this.Reply("EXPORTXX 1,2,XX," + new string('b', 30) + "\r");
            Assert.Equal("error", this.Next());
            this.Reply("EXPORTXX 1," + new string('b', 30) + "\r");
            Assert.Equal("error", this.Next());
            this.Reply(new string('a', 2048));
            Assert.Equal("error", this.Next());
            this.Reply("STATUS TWO\r");
            Assert.Equal("recv STATUS TWO\r", this.Next());

            // Once disconnected, Send must throw an Exception whose message is exactly "not
            // connected".
            this.tcp.Disconnect();
            Assert.Equal("disconnect 127.0.0.1:" + port, this.Next());
            Assert.Equal("not connected", Assert.Throws<Exception>(() => this.tcp.Send("X\r")).Message);
        }

        [Fact]
        public void TcpHandsOnABinaryPacketWholeAndAlone()
        {
            this.Open();
            this.Next();
            // A length of 30 followed by 30 bytes must surface as one recv event, even though the
            // next status line comes in the same write and must follow as its own event.
            string packet = "EXPORTXX 1,2,30," + new string('b', 30) + "\r";
            this.Reply(packet + "STATUS TWO\r");
            Assert.Equal("recv " + packet, this.Next());
            Assert.Equal("recv STATUS TWO\r", this.Next());
            this.tcp.Disconnect();
        }

        [Fact]
        public void TcpDisconnectsWhenThePeerClosesAndReconnectsClean()
        {
            int port = this.Open();
            this.Next();
            // An unterminated fragment is pending when the peer closes; after reconnecting, the
            // first recv must be exactly "STATUS ONE\r", so the fragment must not carry over.
            this.Reply("PART IAL");
            Thread.Sleep(200);
            this.peer.Close();
            Assert.Equal("disconnect 127.0.0.1:" + port, this.Next());

            this.Open();
            this.Next();
            this.Reply("STATUS ONE\r");
            Assert.Equal("recv STATUS ONE\r", this.Next());
            this.Reply("STATUS TWO\r");
            Assert.Equal("recv STATUS TWO\r", this.Next());
            this.tcp.Disconnect();
        }

        [Fact]
        public void TcpKeepAliveTearsDownAFailedSocket()
        {
            this.Open();
            // Linger on with a zero timeout makes Close reset the connection. The loop polls Send
            // for about five seconds (50 × 100 ms), ignoring other failures, until it reports "not
            // connected".
            this.peer.LingerState = new LingerOption(true, 0);
            this.peer.Close();
            for (int i = 0; i < 50; i++)
            {
                Thread.Sleep(100);
                try
                {
                    this.tcp.Send("X\r");
                }
                catch (Exception e) when (e.Message == "not connected")
                {
                    return;
                }
                catch (Exception)
                {
                }
            }

            Assert.True(false, "the connection was not torn down");
        }

        [Fact]
        public void UdpHandsOnMulticastDatagramsWithTheSender()
        {
            int port;
            using (var probe = new UdpClient(0))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }

            using (var udp = new Udp(new byte[] { 239, 1, 2, 3 }, port))
            using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Notify += (d, l) =>
                {
                    this.events.Add("notify " + Encoding.UTF8.GetString(d, 0, l));
                    if (l == 2)
                    {
                        throw new InvalidOperationException("handler failed");
                    }
                };
                udp.NotifyError += (m, s) => this.events.Add(m);
                sender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                var group = new IPEndPoint(IPAddress.Parse("239.1.2.3"), port);
                string from = "[127.0.0.1." + ((IPEndPoint)sender.Client.LocalEndPoint).Port + "]";
                sender.Send(new byte[] { 0x41, 0x42 }, 2, group);
                Assert.Equal(from, this.Next());
                Assert.Equal("notify AB", this.Next());
                Assert.Equal("handler failed", this.Next());
                sender.Send(new byte[] { 0x43 }, 1, group);
                Assert.Equal(from, this.Next());
                Assert.Equal("notify C", this.Next());
            }
        }

        private int Open()
        {
            int port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
            this.tcp.Connect("127.0.0.1", port.ToString());
            this.peer = this.listener.AcceptTcpClient();
            return port;
        }

        private void Reply(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            this.peer.GetStream().Write(data, 0, data.Length);
        }

        private string Next()
        {
            string e;
            Assert.True(this.events.TryTake(out e, 5000), "no event");
            return e;
        }
    }
}
