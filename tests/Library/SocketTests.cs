/*
 * Tests the framed messaging of SocketListener and SocketClient over loopback. The constructor
 * finds a free port and opens a SocketListener whose accept callback puts each socket into a
 * BlockingCollection. It then waits until the listener runs. Each test connects a raw Socket and
 * wraps the accepted side in a SocketClient, so one end can send real frames and the other
 * hand-made bytes. xUnit builds a new instance, and so a new listener, for each test, and Dispose
 * closes it.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using RalneLio.CE.Network;
using Xunit;

namespace RalneLio.CE.Tests.Library
{
    /// <summary>
    /// Framed socket messaging between SocketListener and SocketClient.
    /// </summary>
    public class SocketTests : IDisposable
    {
        readonly BlockingCollection<Socket> accepted = new BlockingCollection<Socket>();
        readonly SocketListener listener;
        readonly int port;

        public SocketTests()
        {
            // Port 0 lets the system choose a free port; the probe is stopped so SocketListener
            // can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener = new SocketListener(port, 10, accepted.Add);
            listener.OpenAsync();
            // OpenAsync may return before the listener is open, and a connection made then could
            // be refused, so Until waits for Runing.
            TestHosts.Until(() => listener.Runing);
        }

        public void Dispose()
        {
            listener.Dispose();
        }

        /// <summary>A raw connection to the listener and the SocketClient on the accepted side.</summary>
        SocketClient Accept(out Socket raw)
        {
            raw = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            raw.Connect(IPAddress.Loopback, port);
            Socket socket;
            // TryTake waits at most 5 seconds, so a connection that is never accepted fails the
            // test instead of hanging it.
            Assert.True(accepted.TryTake(out socket, 5000));
            return new SocketClient(socket) { Timeout = 5000 };
        }

        class Message : IMessage
        {
            public string Type { get; set; }
            public string Data { get; set; }
        }

        [Fact]
        public void SendsTitleAndContentAndAcknowledges()
        {
            Socket raw;
            var server = Accept(out raw);
            var client = new SocketClient(raw) { Timeout = 5000 };

            // Title and content are split at the first colon, so the colons inside the JSON stay
            // in the content.
            client.Send("takeout_valid:{\"id\":1,\"name\":\"外卖\"}");
            string title;
            Assert.Equal("{\"id\":1,\"name\":\"外卖\"}", server.Receive(out title));
            Assert.Equal("takeout_valid", title);
            server.SendAck();
            client.ReceiveAck();

            // Empty data comes back as null content, with the type as the title.
            server.Send(new Message { Type = "pos_connected", Data = "" });
            Assert.Null(client.Receive(out title));
            Assert.Equal("pos_connected", title);

            client.Close();
            // Once the peer has closed, the next Receive on this side is expected to throw
            // ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => server.Receive());
        }

        [Fact]
        public void AClientConnectsByHostName()
        {
            var client = new SocketClient("localhost", port) { Timeout = 5000 };
            Socket socket;
            Assert.True(accepted.TryTake(out socket, 5000));
            client.Send("test:打印测试");
            string title;
            Assert.Equal("打印测试", new SocketClient(socket) { Timeout = 5000 }.Receive(out title));
            client.Close();
        }

        [Fact]
        public void BadMarksAndOverlongFramesAreRefused()
        {
            Socket raw;
            var server = Accept(out raw);
            // Each of the first two frames differs from the third in a single byte: this one in
            // its first byte, the next one in its last.
            raw.Send(new byte[] { 0x02, 1, 0, 0, 0, 0x41, 0x04 });
            Assert.Throws<SocketDataUnpackException>(() => server.ReceiveByte());

            server = Accept(out raw);
            raw.Send(new byte[] { 0x01, 1, 0, 0, 0, 0x41, 0x05 });
            Assert.Throws<SocketDataUnpackException>(() => server.ReceiveByte());

            server = Accept(out raw);
            raw.Send(new byte[] { 0x01, 1, 0, 0, 0, 0x41, 0x04 });
            // With both marks as accepted, Receive(out title) still refuses this frame.
            Assert.Throws<SocketDataUnpackException>(() => server.Receive(out _));

            server = Accept(out raw);
            // Five bytes of content against a MaxLength of 4 are refused with SocketDataException,
            // but not with the unpack subtype used for bad marks.
            server.MaxLength = 4;
            new SocketClient(raw).Send("12345");
            var e = Assert.Throws<SocketDataException>(() => server.Receive());
            Assert.IsNotType<SocketDataUnpackException>(e);
        }
    }
}
