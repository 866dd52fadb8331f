/*
 * Filters and buffers incoming packets by channel. PacketReceived queues a packet only if its
 * channel was subscribed, and it holds the same lock that Subscribe takes. Receive dequeues for
 * one channel. Sends go out as PlayerState, so a body of any other type is sent as null. IsReady
 * needs both a connection and the handshake flag, and any queued packets are dropped when the
 * connection closes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Streetball {
  /// <summary>
  /// The game server's client: the network thread queues the packets of the subscribed channels,
  /// the game's Update takes them.
  /// </summary>
  public class Messenger : NetPacketClient<PlayerState>, IMessenger {
    NetPacketQueue queue = new NetPacketQueue();
    HashSet<uint> channels = new HashSet<uint>();

    public bool IsReady() {
      return IsConnected && shakeHands;
    }

    public void Subscribe(uint channel) {
      lock (channels) {
        channels.Add(channel);
      }
    }

    public NetPacket Receive(uint channel) {
      return queue.Dequeue(channel);
    }

    public T Receive<T>(uint channel) where T : class {
      return Receive(channel)?.message as T;
    }

    public void Send<T>(uint channel, T body) where T : class {
      SendPacket(0, channel, body as PlayerState);
    }

    protected override bool PacketReceived(NetPacket packet) {
      lock (channels) {
        if (channels.Contains(packet.channel)) {
          queue.Enqueue(packet);
        }
      }
      return true;
    }

    protected override void ExceptionOccurred(string message) {
      Debug.LogError(message);
    }

    protected override void OnClose() {
      queue.Clear();
    }
  }
}
