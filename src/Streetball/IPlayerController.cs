/*
 * Declares what the animation and location components read from a player: its location component,
 * position and flags, plus a State* snapshot of the current action. The interface also takes
 * animation-end, animation-event and collision callbacks from those components.
 */
using UnityEngine;

namespace Streetball {
  public interface IPlayerController {

    PlayerLocation GetLocation();

    Vector3 GetPosition();
    bool IsAgent();

    bool IsEnable();
    bool IsReady();

    float ModelScale();
    /// <summary>
    /// PlayerAnimator calls this with the state name once a non-looping state has run its full
    /// length.
    /// </summary>
    void OnAnimationEnd(string stateName);

    void OnAnimationEvent(string eventName);
    void OnCollision(IPlayerController ctrl);

    float SpeedDribble();
    string StateAnimation();
    uint StateLookTarget();
    string StateMask();
    Vector3 StatePosition();
    float StateRadiuScale();
    bool StateReplay();

    Vector3 StateRootScale();

    int StateSkill();
    float StateSpeed();
    string StateStateName();
    float StateTime();
    float StateTransition();
    Vector3 StateVelocity();
    float StateYaw();
  }

}
