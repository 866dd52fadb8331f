/*
 * Packet list that is safe to share across threads, with every access under syncRoot, so one
 * thread can Enqueue while another takes packets out. Each Dequeue overload removes and returns
 * the earliest-added packet that matches its filter, or null when none does.
 */
using UnityEngine;
using System.Collections.Generic;

public class NetPacketQueue
{
	private List<NetPacket> packets = new List<NetPacket>(64);

	private object syncRoot = new object();

	public void Clear()
	{
		lock (this.syncRoot)
		{
			this.packets.Clear();
		}
	}

	public int Count()
	{
		lock (this.syncRoot)
		{
			return this.packets.Count;
		}
	}

	public NetPacket Dequeue()
	{
		NetPacket result = null;
		lock (this.syncRoot)
		{
			if (this.packets.Count > 0)
			{
				result = this.packets[0];
				this.packets.Remove(result);
			}
		}
		return result;
	}

	public NetPacket Dequeue(uint channel)
	{
		NetPacket netPacket = null;
		lock (this.syncRoot)
		{
			// Find scans in insertion order, so the oldest packet on the channel is taken.
			netPacket = this.packets.Find((NetPacket candidate) => candidate.channel == channel);
			if (netPacket != null)
			{
				this.packets.Remove(netPacket);
			}
		}
		return netPacket;
	}

	public NetPacket Dequeue(uint channel, uint msgId)
	{
		NetPacket netPacket = null;
		lock (this.syncRoot)
		{
			netPacket = this.packets.Find((NetPacket candidate) => candidate.channel == channel && candidate.msgId == msgId);
			if (netPacket != null)
			{
				this.packets.Remove(netPacket);
			}
		}
		return netPacket;
	}

	/// <summary>
	/// Takes the oldest packet on channel whose msgId is any entry of msgIds; an empty array
	/// matches nothing.
	/// </summary>
	public NetPacket Dequeue(uint channel, uint[] msgIds)
	{
		NetPacket result = null;
		lock (this.syncRoot)
		{
			for (int i = 0; i < this.packets.Count; i++)
			{
				NetPacket netPacket = this.packets[i];
				if (netPacket.channel == channel)
				{
					for (int j = 0; j < msgIds.Length; j++)
					{
						if (msgIds[j] == netPacket.msgId)
						{
							result = netPacket;
							break;
						}
					}
					if (result != null)
					{
						this.packets.RemoveAt(i);
						break;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Takes the oldest packet stamped strictly before time; NetPacketClient stamps packets from
	/// Now when it decodes them.
	/// </summary>
	public NetPacket Dequeue(float time)
	{
		NetPacket netPacket = null;
		lock (this.syncRoot)
		{
			netPacket = this.packets.Find((NetPacket candidate) => candidate.time < time);
			if (netPacket != null)
			{
				this.packets.Remove(netPacket);
			}
		}
		return netPacket;
	}

	public void Enqueue(NetPacket packet)
	{
		lock (this.syncRoot)
		{
			this.packets.Add(packet);
		}
	}
}
