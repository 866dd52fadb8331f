/*
 * Adds packet framing to BaseTcpClient for message type T. ShakeHands sends a 4-byte client key,
 * and the first 4 bytes received afterwards are the server key; a nonzero server key turns on
 * encryption of outgoing frames with the client key and decryption of incoming ones with the
 * server key. After that, DataReceived gathers bytes in packetBuffer, cuts out complete
 * length-prefixed frames, decodes them with NetPacket and passes each to PacketReceived. A partial
 * frame is kept for the next read, and Now stamps each decoded packet with the seconds since
 * Initialize.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net;

public abstract class NetPacketClient<T> : BaseTcpClient
{
	private const int KeyMultiplier = 16807;

	private const int KeyIncrement = 13;

	private int serverKey;

	private int clientKey;

	private bool needEncrypt;

	private int bufferedLength;

	/// <summary>
	/// Holds received bytes not yet consumed, counted from index 0 by bufferedLength; it grows on
	/// demand and is never shrunk.
	/// </summary>
	private byte[] packetBuffer = new byte[10240];

	/// <summary>
	/// Static, so each closed generic type keeps its own start time.
	/// </summary>
	private static long startTicks;

	protected bool shakeHands;

    protected abstract bool PacketReceived(NetPacket packet);

	protected override void DataReceived(byte[] data, int length)
	{
		if (length <= 0)
		{
			return;
		}
		// Starts as all buffered bytes and goes down as frames are consumed.
		int remaining = this.bufferedLength + length;
		if (this.packetBuffer.Length < remaining)
		{
			// Sized at twice the bytes now needed, leaving room for further reads.
			byte[] array = new byte[remaining * 2];
			System.Buffer.BlockCopy(this.packetBuffer, 0, array, 0, this.bufferedLength);
			this.packetBuffer = array;
		}
		System.Buffer.BlockCopy(data, 0, this.packetBuffer, this.bufferedLength, length);
		this.bufferedLength += length;
		// Until the handshake completes, the first 4 bytes are the server key; any bytes after
		// them are fed back through DataReceived as ordinary frame data.
		if (!this.shakeHands)
		{
			if (this.bufferedLength < 4)
			{
				return;
			}
			Debug.Log("shakeHands success");
			this.serverKey = IPAddress.NetworkToHostOrder(NetUtil.BytesToInt(this.packetBuffer, 0));
            this.needEncrypt = (this.serverKey != 0);
			this.bufferedLength = 0;
			this.shakeHands = true;
			byte[] rest = new byte[remaining - 4];
			System.Buffer.BlockCopy(this.packetBuffer, 4, rest, 0, rest.Length);
			this.DataReceived(rest, rest.Length);
		}
		else
		{
			int offset = 0;
			// 10 bytes is the smallest whole frame: a 4-byte length plus the 6-byte header.
			while (remaining >= 10)
			{
				Debug.Log("Received Normal Data");
				int packetLength = NetUtil.BytesToInt(this.packetBuffer, offset);
				packetLength = IPAddress.NetworkToHostOrder(packetLength);
				// A length under 6 cannot hold the header, so the frame boundaries are lost and
				// the connection is closed.
				if (packetLength < 6)
				{
					Debug.Log("[NetPacketClient DataReceived] receive invalid packet length = " + packetLength);
					this.ExceptionOccurred("receive invalid packet length = " + packetLength);
					this.Close();
					return;
				}
				// Partial frame: stop and keep it for the next read. Example: with 50 bytes
				// remaining, a length of 60 needs 64, so it waits.
				if (packetLength > remaining - 4)
				{
					break;
				}
				Debug.Log("Received Normal Data 1");
				if (this.needEncrypt)
				{
					// Decrypts the frame in place, after the length prefix and before decoding.
					NetUtil.DecryptBytes(this.serverKey * KeyMultiplier + KeyIncrement, this.packetBuffer, offset + 4, packetLength);
				}
				NetPacket netPacket = new NetPacket();
				// A frame that fails to decode is skipped, and parsing moves on to the next one.
				if (!netPacket.Decode<T>(this.packetBuffer, offset + 4, packetLength))
				{
					Debug.Log("[NetPacketClient DataReceived] NetPacket Decode Error!");
					offset += packetLength + 4;
					remaining -= packetLength + 4;
					continue;
				}
				netPacket.time = NetPacketClient<T>.Now();
				// A false return from the subclass closes the connection.
				if (!this.PacketReceived(netPacket))
				{
					Debug.Log("[NetPacketClient DataReceived] receive invalid packet. id = " + netPacket.msgId);
					this.ExceptionOccurred("receive invalid packet. id = " + netPacket.msgId);
					this.Close();
					return;
				}
				packetLength += 4;
				offset += packetLength;
				remaining -= packetLength;
			}
			// Moves the unconsumed tail to the front of the buffer so the next read appends after
			// it.
			if (this.bufferedLength > 0)
			{
				System.Array.Copy(this.packetBuffer, offset, this.packetBuffer, 0, remaining);
			}
			this.bufferedLength = remaining;
		}
	}

	public static void Initialize()
	{
		NetPacketClient<T>.startTicks = DateTime.Now.Ticks;
	}

	public static float Now()
	{
		DateTime now = DateTime.Now;
		// Ticks are 100 ns, so dividing by 10000 gives whole milliseconds, and multiplying by
		// 0.001 gives seconds. Example: 25,000,000 ticks gives 2500 ms, which is 2.5.
		long num = (now.Ticks - NetPacketClient<T>.startTicks) / 10000L;
		return num * 0.001f;
	}

	/// <summary>
	/// Logs and drops the packet when disconnected.
	/// </summary>
	public void SendPacket(uint msgId, uint channel, T message)
	{
		if (!this.IsConnected)
		{
			Debug.Log(string.Format("[NetPacketClient SendPacket] send fail because not Connect! msgId = {0}, channel = {1} ", msgId, channel));
			return;
		}
		NetPacket netPacket = new NetPacket();
		netPacket.msgId = msgId;
		netPacket.channel = channel;
		netPacket.message = message;
		MemoryStream memoryStream = netPacket.Encode<T>();
		if (this.needEncrypt)
		{
			// Encryption starts after the 4-byte length prefix, so the receiver can still read the
			// length in clear.
			NetUtil.EncryptBytes(this.clientKey * KeyMultiplier + KeyIncrement, memoryStream.GetBuffer(), 4, (int)(memoryStream.Length - 4L));
		}
		Debug.Log(string.Format("[NetPacketClient SendPacket] msgId = {0}, channel = {1}, byte length = {2}", msgId, channel, memoryStream.Length));
		this.Send(memoryStream.GetBuffer(), (int)memoryStream.Length);
	}

	/// <summary>
	/// Resets framing so the next 4 received bytes are read as the server key, then sends the
	/// client key, the milliseconds since Initialize, in network order.
	/// </summary>
	public void ShakeHands()
	{
		this.shakeHands = false;
		this.bufferedLength = 0;
		byte[] array = new byte[4];
		this.serverKey = 0;
        this.clientKey = (int)(NetPacketClient<T>.Now() * 1000);
        int networkKey = IPAddress.HostToNetworkOrder(this.clientKey);
		NetUtil.IntToBytes(networkKey, array);
		this.Send(array, 4);
        Debug.Log("[NetPacketClient ShakeHands] Client key sent");
	}

	/// <summary>
	/// Joins each byte's decimal value with no separator; for example, bytes 1 and 23 give "123".
	/// </summary>
	private string BytesToString(byte[] data)
	{
		string text = string.Empty;
		for (int i = 0; i < data.Length; i++)
		{
			text += data[i];
		}
		return text;
	}
}
