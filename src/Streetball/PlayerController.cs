/*
 * Feeds one player from its channel. Join stores the messenger and links this controller and the
 * match into the PlayerLocation on the same object and into the PlayerAnimator among its children.
 * Before Join, Update does nothing and IsReady is false. Update drains every queued state for the
 * channel in one frame and hands each one to location, then to animator, so intermediate states
 * are passed on in order rather than skipped. The animation and collision callbacks only log.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Streetball {
  /// <summary>
  /// A player of the match: takes the states of its channel and hands them to its PlayerLocation
  /// and PlayerAnimator.
  /// </summary>
  public class PlayerController : MonoBehaviour, IPlayerController {
    public uint channel;
    public bool isAgent;
    public float modelScale = 1;
    public float speedDribble = 1;
    public List<PlayerAnimation> animations = new List<PlayerAnimation>();

    IMessenger messenger;
    PlayerLocation location;
    PlayerAnimator animator;
    PlayerState state;

    public void Join(IMatchManager match, IMessenger messenger) {
      this.messenger = messenger;
      location = GetComponent<PlayerLocation>();
      animator = GetComponentInChildren<PlayerAnimator>();
      location.player = this;
      location.match = match;
      animator.player = this;
      animator.match = match;
    }

    void Update() {
      PlayerState next;
      // A null result ends the loop for this frame. With Messenger, null also comes from a packet
      // whose message is not a PlayerState, and any packets behind that one wait until the next
      // frame.
      while (messenger != null && (next = messenger.Receive<PlayerState>(channel)) != null) {
        state = next;
        // Find gives null when no asset's AnimName equals the state's animation, for instance when
        // the animations list is empty, and that null is passed on.
        location.OnStateChanged(animations.Find(anim => anim.AnimName == state.animation));
        animator.OnStateChanged();
      }
    }

    public bool IsReady() {
      return messenger != null && messenger.IsReady() && state != null;
    }

    public bool IsEnable() {
      return enabled;
    }

    public bool IsAgent() {
      return isAgent;
    }

    public float ModelScale() {
      return modelScale;
    }

    public float SpeedDribble() {
      return speedDribble;
    }

    public Vector3 GetPosition() {
      return transform.position;
    }

    public PlayerLocation GetLocation() {
      return location;
    }

    public void OnAnimationEnd(string stateName) {
      Debug.Log("player " + channel + ": animation " + stateName + " ended");
    }

    public void OnAnimationEvent(string eventName) {
      Debug.Log("player " + channel + ": event " + eventName);
    }

    public void OnCollision(IPlayerController ctrl) {
      // The cast throws InvalidCastException for any IPlayerController that is not a
      // PlayerController.
      Debug.Log("player " + channel + " collided with player " + ((PlayerController)ctrl).channel);
    }

    /// <summary>
    /// Each State accessor dereferences the last state, so it throws NullReferenceException until
    /// the first state arrives; check IsReady first.
    /// </summary>
    public string StateAnimation() { return state.animation; }
    public uint StateLookTarget() { return state.lookTarget; }
    public string StateMask() { return state.mask; }
    /// <summary>
    /// Vec3 converts implicitly, so a position absent from the message reads as Vector3.zero.
    /// </summary>
    public Vector3 StatePosition() { return state.position; }
    public float StateRadiuScale() { return state.radiusScale; }
    public bool StateReplay() { return state.replay; }
    public Vector3 StateRootScale() { return state.rootScale; }
    public int StateSkill() { return state.skill; }
    public float StateSpeed() { return state.speed; }
    public string StateStateName() { return state.stateName; }
    public float StateTime() { return state.time; }
    public float StateTransition() { return state.transition; }
    public Vector3 StateVelocity() { return state.velocity; }
    public float StateYaw() { return state.yaw; }
  }
}
