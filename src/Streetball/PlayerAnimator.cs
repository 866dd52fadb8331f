/*
 * Drives a Unity Animator from a player's state. OnStateChanged crossfades layer 0 to the state's
 * animation and, when the state names a mask, plays it at full weight on layer 1. Update feeds
 * normalized movement and turn parameters every frame and watches for a non-looping state that has
 * run its full length, then reports that once through OnAnimationEnd. Movement values come from
 * the PlayerLocation on this object or a parent, and timing uses the match clock.
 */
using UnityEngine;

namespace Streetball {
  public class PlayerAnimator : MonoBehaviour {

    public IPlayerController player;
    public IMatchManager match;
    
    PlayerLocation location;
    Animator animator;
    string stateName;
    float startTime;
    bool isAnimationEnd;

    public bool IsAnimationEnd {
      get {
        return isAnimationEnd;
      }
    }

    public bool IsInTransition {
      get {
        return animator.IsInTransition(0);
      }
    }

    public float NormalizedTime {
      get {
        var normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        // Keeps only the fractional part, so a looping state at 2.3 reports 0.3, the progress
        // through its current cycle.
        normalizedTime -= (int)normalizedTime;
        return normalizedTime;
      }
    }

    void Awake() {
      location = GetComponentInParent<PlayerLocation>();
      animator = GetComponent<Animator>();
      // Root motion is turned off so clips do not move the transform by themselves.
      animator.applyRootMotion = false;
      animator.speed = 1;
    }

    public void OnAnimEvent(string name) {
      if (player != null) {
        // Keeps the text after the first dot: "anim.fire" gives "fire", and a name with no dot
        // passes through whole because IndexOf returns -1.
        int index = name.IndexOf(".");
        var eventName = name.Substring(index + 1);
        player.OnAnimationEvent(eventName);
      }
    }
    
    public void OnStateChanged() {
      var hasMask = !string.IsNullOrEmpty(player.StateMask());
      animator.speed = player.StateSpeed();
      // The animation restarts only when the state name changes or replay is requested; the speed
      // above is applied in either case.
      if(player.StateReplay() || stateName != player.StateStateName()) {
        stateName = player.StateStateName();
        // Layer 1 is cleared first so a previous mask does not stay blended in when the new state
        // has none.
        animator.SetLayerWeight(1, 0);
        // Start time on the match clock, compared with the clip length in Update.
        this.startTime = match.CurrentTime();
        animator.CrossFade(stateName, player.StateTransition(), 0, 0);        
        if (hasMask) {
          animator.SetLayerWeight(1, 1);
          animator.CrossFade(player.StateMask(), 0, 1);
        }
        isAnimationEnd = false;
      }
    }

    public void ResetParams() {
      animator.SetFloat("moveForward", 0);
      animator.SetFloat("moveRight", 0);
      animator.SetFloat("turn", 0);
    }

    public void SetSpeed(float speed) {
      this.animator.speed = speed;
    }

    void Update() {
      if (player == null || !player.IsReady() || animator == null || !animator.isActiveAndEnabled) {
        return;
      }
      // Dividing by the dribble speed makes moving at dribble speed read as 1 on the blend axes;
      // the result is then expressed in this object's local frame.
      Vector3 speed = location.velocity / player.SpeedDribble();
      Vector3 direction = transform.InverseTransformDirection(speed);

      var norSpeed = Vector3.ProjectOnPlane(direction, Vector3.up);
      // Turn rate as a fraction of the current animation turn limit, both in degrees per second
      // from PlayerLocation.
      var norTurnRate = location.turnSpeed / location.animTurnSpeed;
      animator.SetFloat("moveForward", norSpeed.z);
      animator.SetFloat("moveRight", norSpeed.x);
      animator.SetFloat("turn", norTurnRate);
      if (isAnimationEnd) {
        return;
      }
      AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
      // Only a non-looping state matching the last requested name counts, so while the old state
      // is still current during a crossfade, nothing ends.
      if (!stateInfo.loop && stateInfo.IsName(stateName)) {
        float passTime = match.CurrentTime() - startTime;
        // Once the elapsed match time reaches the state length, the mask layer is dropped and the
        // end is reported; isAnimationEnd then blocks repeats until the next state change.
        if (stateInfo.length <= passTime) {
          isAnimationEnd = true;
          animator.SetLayerWeight(1, 0);
          player.OnAnimationEnd(stateName);
        }
      }
    }
  }
}
