/*
 * Runs the match. On Start it records the start time, calls Initialize before it creates the
 * messenger, connects the messenger to host:port, joins each player to this match and the
 * messenger, and subscribes the messenger to that player's channel. Each Update first sends the
 * handshake once the connection is up, and only once. It then rebuilds every player's
 * closedPlayers list from pairwise distances. The court bounds, basket and three-point radius are
 * used only by the two MakeSureInside clamps.
 */
using UnityEngine;

namespace Streetball {
  /// <summary>
  /// The match that the engine starts: connects to the game server, hands the messenger to the
  /// players, keeps the court and the match clock.
  /// </summary>
  public class MatchManager : MonoBehaviour, IMatchManager {
    public string host = "127.0.0.1";
    public int port;
    public PlayerController[] players = new PlayerController[0];

    // a FIBA 3x3 half court, the basket's rim at its height
    public float minX = -7.5f;
    public float maxX = 7.5f;
    public float minZ = 0;
    public float maxZ = 11;
    public Vector3 basket = new Vector3(0, 3.05f, 1.575f);
    public float threePointRadius = 6.75f;
    public float playerRadius = 0.4f;

    Messenger messenger;
    float startTime;
    bool handsShaken;

    void Start() {
      startTime = Time.time;
      NetPacketClient<PlayerState>.Initialize();
      messenger = new Messenger();
      messenger.SetEndPoint(host, port);
      messenger.BeginConnect();
      foreach (var player in players) {
        player.Join(this, messenger);
        messenger.Subscribe(player.channel);
      }
    }

    void Update() {
      if (!handsShaken && messenger.IsConnected) {
        messenger.ShakeHands();
        handsShaken = true;
      }
      foreach (var player in players) {
        // The list is cleared and refilled every frame, so it holds only this frame's contacts,
        // and a player that is not ready ends up with an empty list. Each pair is tested from both
        // sides, so a contact shows up in both players' lists.
        var closedPlayers = player.GetLocation().closedPlayers;
        closedPlayers.Clear();
        foreach (var other in players) {
          if (other != player && player.IsReady() && other.IsReady()) {
            float distance = Vector3.Distance(player.GetPosition().YZero(), other.GetPosition().YZero());
            // The contact threshold scales playerRadius by the sum of both states' radiusScale:
            // with 0.4 and scales of 1 and 1, two players are in contact when they are less than
            // 0.8 apart.
            if (distance < playerRadius * (player.StateRadiuScale() + other.StateRadiuScale())) {
              closedPlayers.Add(other);
            }
          }
        }
      }
    }

    /// <summary>
    /// Seconds since this match's Start ran, not since the engine began.
    /// </summary>
    public float CurrentTime() {
      return Time.time - startTime;
    }

    public Vector3 MakeSureInside(Vector3 position3d) {
      position3d.x = Mathf.Clamp(position3d.x, minX, maxX);
      position3d.z = Mathf.Clamp(position3d.z, minZ, maxZ);
      return position3d;
    }

    /// <summary>
    /// First clamps the position to the court rectangle. If the flags then put it on the wrong side
    /// of the three-point circle around the basket's ground point, it moves radially onto that
    /// circle and keeps its y. Example: with inside3pt, the point (0, 0, 10) is 8.425 from the
    /// basket, more than 6.75, so it moves to z 8.325.
    /// </summary>
    public Vector3 MakeSureInside(Vector3 position3d, bool inside3pt, bool outside3pt) {
      position3d = MakeSureInside(position3d);
      var offset = (position3d - basket).YZero();
      float distance = offset.magnitude;
      if ((inside3pt && distance > threePointRadius) || (outside3pt && distance < threePointRadius)) {
        var onArc = basket + offset.normalized * threePointRadius;
        position3d.x = onArc.x;
        position3d.z = onArc.z;
      }
      return position3d;
    }
  }
}
