// Stand-in for the game's server: on 127.0.0.1 it answers each client's key with a key of its own,
// relays every client's packet to every client, and sends the player states typed on its standard
// input, one a line: the channel, then the state as JSON, e.g. 1 {"velocity":{"x":2},"yaw":90}
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Streetball;

public class GameServer : IDisposable
{
    private class Client
    {
        public TcpClient tcp;
        public int clientKey;
        public int serverKey;
    }

    private readonly TcpListener listener;

    private readonly List<Client> clients = new List<Client>();

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public GameServer(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }) { IsBackground = true }.Start();
    }

    private void Serve(TcpClient tcp)
    {
        Client client = new Client { tcp = tcp, serverKey = Random.Shared.Next(1, int.MaxValue) };
        try
        {
            NetworkStream stream = tcp.GetStream();
            client.clientKey = IPAddress.NetworkToHostOrder(NetUtil.BytesToInt(Read(stream, 4), 0));
            byte[] key = new byte[4];
            NetUtil.IntToBytes(IPAddress.HostToNetworkOrder(client.serverKey), key);
            lock (clients)
            {
                stream.Write(key);
                clients.Add(client);
            }
            while (true)
            {
                byte[] head = Read(stream, 4);
                byte[] packet = new byte[4 + IPAddress.NetworkToHostOrder(NetUtil.BytesToInt(head, 0))];
                head.CopyTo(packet, 0);
                stream.ReadExactly(packet, 4, packet.Length - 4);
                NetUtil.DecryptBytes(client.clientKey * 16807 + 13, packet, 4, packet.Length - 4);
                Broadcast(packet);
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
        }
        lock (clients)
        {
            clients.Remove(client);
        }
        tcp.Close();
    }

    private static byte[] Read(Stream stream, int count)
    {
        byte[] data = new byte[count];
        stream.ReadExactly(data, 0, count);
        return data;
    }

    // sends a packet to every client, encrypted with the key that client was given; returns their number
    public int Broadcast(byte[] packet)
    {
        lock (clients)
        {
            foreach (Client client in clients)
            {
                byte[] data = (byte[])packet.Clone();
                NetUtil.EncryptBytes(client.serverKey * 16807 + 13, data, 4, data.Length - 4);
                try
                {
                    client.tcp.GetStream().Write(data);
                }
                catch (IOException)
                {
                }
            }
            return clients.Count;
        }
    }

    public int SendState(string line)
    {
        int space = line.IndexOf(' ');
        PlayerState state = JsonSerializer.Deserialize<PlayerState>(line.Substring(space + 1), new JsonSerializerOptions { IncludeFields = true });
        NetPacket packet = new NetPacket { channel = uint.Parse(line.Substring(0, space)), message = state };
        return Broadcast(packet.Encode<PlayerState>().ToArray());
    }

    public void Dispose()
    {
        listener.Stop();
        lock (clients)
        {
            clients.ForEach(client => client.tcp.Close());
        }
    }

    public static void Main(string[] args)
    {
        GameServer server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine("listening on 127.0.0.1:" + server.Port);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Console.WriteLine("sent to " + server.SendState(line) + " client(s)");
            }
            catch (Exception e)
            {
                Console.WriteLine("bad state line: " + e.Message);
            }
        }
    }
}
