/*
 * Carries one player's state as a protobuf message, with each field under a fixed tag from 1 to
 * 14. The wire format depends on the tags, not on field names or order, so the tags must stay as
 * they are for encoded states to keep decoding. Vec3 stands in for Vector3 inside the message and
 * converts both ways implicitly, and a null Vec3 reads as zero.
 */
using ProtoBuf;
using UnityEngine;

namespace Streetball {
  /// <summary>
  /// The player's state as the server sends it.
  /// </summary>
  [ProtoContract]
  public class PlayerState {
    [ProtoMember(1)] public string animation;
    [ProtoMember(2)] public uint lookTarget;
    [ProtoMember(3)] public string mask;
    [ProtoMember(4)] public Vec3 position;
    [ProtoMember(5)] public float radiusScale;
    [ProtoMember(6)] public bool replay;
    [ProtoMember(7)] public Vec3 rootScale;
    [ProtoMember(8)] public int skill;
    [ProtoMember(9)] public float speed;
    [ProtoMember(10)] public string stateName;
    [ProtoMember(11)] public float time;
    [ProtoMember(12)] public float transition;
    [ProtoMember(13)] public Vec3 velocity;
    [ProtoMember(14)] public float yaw;

    /// <summary>
    /// A Vector3 as protobuf-net sees it; an absent one is zero.
    /// </summary>
    [ProtoContract]
    public class Vec3 {
      [ProtoMember(1)] public float x;
      [ProtoMember(2)] public float y;
      [ProtoMember(3)] public float z;

      public static implicit operator Vector3(Vec3 v) {
        return v == null ? Vector3.zero : new Vector3(v.x, v.y, v.z);
      }

      /// <summary>
      /// This always builds a new Vec3, so assigning a Vector3 to a field never leaves it null.
      /// </summary>
      public static implicit operator Vec3(Vector3 v) {
        return new Vec3 { x = v.x, y = v.y, z = v.z };
      }
    }
  }
}
