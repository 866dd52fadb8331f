/*
 * Converts one message to and from a wire frame: a 4-byte big-endian length, a header byte, a
 * checksum byte, 16-bit big-endian msgId and channel, then the protobuf-net body. Encode writes
 * the whole frame, while Decode reads a frame whose length prefix the caller has already stripped.
 * The checksum is NetUtil.BCC over every byte after the header and checksum bytes.
 */
using System;
using System.Net;
using System.IO;
using UnityEngine;
using ProtoBuf;

public class NetPacket
{
    private const byte HeadByte = 204;

    public uint msgId;

    public uint channel;

    public float time;

    public object message;

    public byte checksum;

    /// <summary>
    /// count is the length field's value, and data[offset] is the header byte. Returns false on a
    /// wrong header, a checksum mismatch or a body that cannot be read as T; on success it sets
    /// msgId, channel, checksum and message.
    /// </summary>
    public bool Decode<T>(byte[] data, int offset, int count)
    {
        byte bcc = NetUtil.BCC(data, offset + 2, count - 2);
        MemoryStream memoryStream = new MemoryStream(data, offset, count);
        BinaryReader binaryReader = new BinaryReader(memoryStream);
        byte head = binaryReader.ReadByte();
        this.checksum = binaryReader.ReadByte();
        if (head == HeadByte && this.checksum == bcc)
        {
            // Read as signed 16-bit and cast through ushort, so ids above 32767 come back
            // positive.
            this.msgId = (uint)(ushort)IPAddress.NetworkToHostOrder(binaryReader.ReadInt16());
            this.channel = (uint)(ushort)IPAddress.NetworkToHostOrder(binaryReader.ReadInt16());
            try
            {
                this.message = Serializer.Deserialize<T>(memoryStream);
            }
            catch (Exception)
            {
                memoryStream.Close();
                return false;
            }
            memoryStream.Close();
            return true;
        }
        Debug.LogError("invalid netpacket.bcc error: " + head + ", " + this.checksum + ", " + bcc);
        memoryStream.Close();
        return false;
    }

    /// <summary>
    /// The stream is returned at position 0, and its GetBuffer may be longer than Length, so
    /// callers must use Length. Example: a 10-byte body gives a length field of 16 and a 20-byte
    /// frame.
    /// </summary>
    public MemoryStream Encode<T>()
    {
        MemoryStream memoryStream = new MemoryStream();
        BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

        MemoryStream source = new MemoryStream();
        Serializer.Serialize<T>(source, (T)this.message);
        // The header byte fills both header slots at first; the checksum slot is overwritten once
        // the body is written and the checksum can be computed over it.
        this.checksum = HeadByte;
        int value = (int)source.Length + 6;
        binaryWriter.Write(IPAddress.HostToNetworkOrder(value));
        binaryWriter.Write(this.checksum);
        binaryWriter.Write(this.checksum);
        binaryWriter.Write(IPAddress.HostToNetworkOrder((short)this.msgId));
        binaryWriter.Write(IPAddress.HostToNetworkOrder((short)this.channel));
        binaryWriter.Write(source.GetBuffer(), 0, (int)source.Length);
        this.checksum = NetUtil.BCC(memoryStream.GetBuffer(), 6, (int)(memoryStream.Length - 6L));
        memoryStream.GetBuffer()[5] = this.checksum;
        memoryStream.Seek(0L, SeekOrigin.Begin);
        source.Close();
        return memoryStream;
    }

    /// <summary>
    /// Equality uses msgId, channel and checksum only; message and time are ignored.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        NetPacket netPacket = obj as NetPacket;
        return netPacket != null &&
            this.msgId == netPacket.msgId &&
            this.channel == netPacket.channel &&
            this.checksum == netPacket.checksum;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
