/*
 * Tests the networking layer: Messenger against a GameServer and against a raw TcpListener playing
 * the server, NetPacket encoding and its checksum, NetPacketQueue selection, and IPV6Help address
 * parsing. The assembly attribute runs tests one at a time, since MatchTests swaps the static
 * Console output and all tests share the static engine Time.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Streetball;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NetworkTests
{
    /// <summary>
    /// Polls every 10 ms and fails after 500 tries, about five seconds.
    /// </summary>
    internal static void WaitFor(Func<bool> condition)
    {
        for (int i = 0; !condition(); i++)
        {
            Assert.True(i < 500, "timed out");
            Thread.Sleep(10);
        }
    }

    static Messenger Connect(string host, int port)
    {
        // Initialize runs before the Messenger is used; the connection then takes two waits, one
        // for the socket and, after ShakeHands, one for readiness.
        NetPacketClient<PlayerState>.Initialize();
        var messenger = new Messenger();
        messenger.SetEndPoint(host, port);
        Assert.True(messenger.BeginConnect());
        WaitFor(() => messenger.IsConnected);
        messenger.ShakeHands();
        WaitFor(messenger.IsReady);
        return messenger;
    }

    [Fact]
    public void MessengerSendsAndReceivesThroughTheServer()
    {
        using var server = new GameServer(0);
        var messenger = Connect("localhost", server.Port);
        messenger.Subscribe(1);
        // Channel 2 is not subscribed, so this state never comes back and Receive(2) stays null;
        // the two channel-1 states arrive in send order.
        messenger.Send(2, new PlayerState { stateName = "lost" });
        messenger.Send(1, new PlayerState { stateName = "run", velocity = new Vector3(1, 0, 2), yaw = 90 });
        messenger.Send(1, new PlayerState { stateName = "shoot", animation = "jump", replay = true });
        PlayerState first = null;
        WaitFor(() => (first = messenger.Receive<PlayerState>(1)) != null);
        Assert.Equal("run", first.stateName);
        Assert.Equal(new Vector3(1, 0, 2), (Vector3)first.velocity);
        Assert.Equal(90, first.yaw);
        PlayerState second = null;
        WaitFor(() => (second = messenger.Receive<PlayerState>(1)) != null);
        Assert.Equal("jump", second.animation);
        Assert.True(second.replay);
        Assert.Null(messenger.Receive(2));
        messenger.Close();
    }

    static byte[] Encode(uint channel, string stateName)
    {
        return new NetPacket { msgId = 7, channel = channel, message = new PlayerState { stateName = stateName } }.Encode<PlayerState>().ToArray();
    }

    [Fact]
    public void PacketsDecodeOnlyWithTheirChecksum()
    {
        byte[] data = Encode(3, "idle");
        var packet = new NetPacket();
        // Decode skips the first four bytes of the encoding.
        Assert.True(packet.Decode<PlayerState>(data, 4, data.Length - 4));
        Assert.Equal(7u, packet.msgId);
        Assert.Equal(3u, packet.channel);
        Assert.Equal("idle", ((PlayerState)packet.message).stateName);
        // Flipping one bit of the last byte makes Decode fail.
        data[data.Length - 1] ^= 1;
        Assert.False(new NetPacket().Decode<PlayerState>(data, 4, data.Length - 4));
    }

    [Fact]
    public void ClientReassemblesPacketsAndClosesOnABadLength()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var messenger = new Messenger();
        messenger.SetEndPoint("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        messenger.BeginConnect();
        using var socket = listener.AcceptSocket();
        messenger.Subscribe(1);
        WaitFor(() => messenger.IsConnected);
        messenger.ShakeHands();
        // The client opens with four bytes and is ready only after the four-byte reply.
        Assert.Equal(4, socket.Receive(new byte[4]));
        socket.Send(new byte[4]);
        WaitFor(messenger.IsReady);

        byte[] split = Encode(1, "split");
        // Seven bytes are not a whole packet, so nothing is delivered until the rest arrives.
        socket.Send(split.Take(7).ToArray());
        Thread.Sleep(100);
        Assert.Null(messenger.Receive(1));
        socket.Send(split.Skip(7).ToArray());
        WaitFor(() => messenger.Receive<PlayerState>(1)?.stateName == "split");

        // Two packets in one send come out as two states, in order.
        socket.Send(Encode(1, "one").Concat(Encode(1, "two")).ToArray());
        WaitFor(() => messenger.Receive<PlayerState>(1)?.stateName == "one");
        WaitFor(() => messenger.Receive<PlayerState>(1)?.stateName == "two");

        // A frame whose length the client rejects closes the connection.
        socket.Send(new byte[] { 0, 0, 0, 5, 204, 0, 0, 0, 0, 1 });
        WaitFor(() => !messenger.IsConnected);
        listener.Stop();
    }

    class ClosingMessenger : Messenger
    {
        /// <summary>
        /// Counts OnClose calls and still runs the base close.
        /// </summary>
        public int closes;

        protected override void OnClose()
        {
            closes++;
            base.OnClose();
        }
    }

    [Fact]
    public void ClientClosesWhenTheConnectionEndsAndConnectsAgain()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var messenger = new ClosingMessenger();
        messenger.SetEndPoint("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        messenger.Subscribe(1);
        // Two rounds on one Messenger: each takes the handshake and a packet, then the server
        // closes; the second round closes with zero linger, so the socket is reset rather than
        // shut down in order. Both must give exactly one OnClose.
        for (int i = 1; i <= 2; i++)
        {
            messenger.BeginConnect();
            using var socket = listener.AcceptSocket();
            WaitFor(() => messenger.IsConnected);
            messenger.ShakeHands();
            Assert.Equal(4, socket.Receive(new byte[4]));
            // the key, a packet and half of one in one read; the half is lost with the connection
            socket.Send(new byte[4].Concat(Encode(1, "first")).Concat(Encode(1, "half").Take(7)).ToArray());
            WaitFor(() => messenger.Receive<PlayerState>(1)?.stateName == "first");
            if (i == 2)
            {
                socket.LingerState = new LingerOption(true, 0);
            }
            socket.Close();
            WaitFor(() => messenger.closes == i);
            Assert.False(messenger.IsConnected);
        }
        listener.Stop();
        // With the listener stopped this connect fails, and the failure counts as a third close.
        messenger.BeginConnect();
        WaitFor(() => messenger.closes == 3);
    }

    [Fact]
    public void QueueTakesByChannelMsgIdAndTime()
    {
        var queue = new NetPacketQueue();
        queue.Enqueue(new NetPacket { channel = 1, msgId = 1, time = 3 });
        queue.Enqueue(new NetPacket { channel = 2, msgId = 2, time = 2 });
        queue.Enqueue(new NetPacket { channel = 2, msgId = 3, time = 1 });
        queue.Enqueue(new NetPacket { channel = 1, msgId = 4, time = 4 });
        // Channel 2 with msgId 3 is taken; channel 1 has no msgId 2, so null; then msgId 4 is
        // taken from the list.
        Assert.Equal(3u, queue.Dequeue(2, 3).msgId);
        Assert.Null(queue.Dequeue(1, 2));
        Assert.Equal(4u, queue.Dequeue(1, new uint[] { 4, 9 }).msgId);
        // Takes the packet with time 2, the only one not after 2.5, leaving msgId 1 for the last
        // call.
        Assert.Equal(2u, queue.Dequeue(2.5f).msgId);
        Assert.Equal(1u, queue.Dequeue(1).msgId);
        Assert.Equal(0, queue.Count());
    }

    [Fact]
    public void AddressLiteralsKeepTheirFamily()
    {
        // IPv4 and IPv6 literals come back unchanged, with ipv6 set only for the IPv6 one.
        IPV6Help.GetIPType("127.0.0.1", 80, out string address, out bool ipv6);
        Assert.Equal(("127.0.0.1", false), (address, ipv6));
        IPV6Help.GetIPType("::1", 80, out address, out ipv6);
        Assert.Equal(("::1", true), (address, ipv6));
    }
}
