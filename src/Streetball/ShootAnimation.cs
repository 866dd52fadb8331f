/*
 * Stores a recorded ball flight as a ScriptableObject asset: position and rotation curves keyed
 * from a transform's local pose, plus named events for goals, hoop and ground hits, and rebounds.
 * Callers sample the flight at a time, optionally with x negated, and can blend in an offset so
 * that a ball starting away from the recorded start converges onto the path by the first
 * collision. Event helpers give the end time, the first contact and the moment the ball becomes
 * loose. GetReboundEvent can derive a rebound event from the curve and store it when none was
 * recorded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Streetball {

  ///<summary>
  ///Create ShootAnimation
  ///</summary>
  [CreateAssetMenu(menuName = "Shoot Animation")]
  public class ShootAnimation : ScriptableObject {

    public const string GOAL = "Goal";
    public const string HIT_GROUND = "HitGround";
    public const string HIT_HOOP = "HitHoop";
    public const string REBOUND = "Rebound";

    // position
    public Vector3Curve position = new Vector3Curve();
    // rotation
    public QuaternionCurve rotation = new QuaternionCurve();
    // event list
    public List<Event> events = new List<Event>();

    public bool HasGoal {
      get {
        return FindEvent(GOAL) != null;
      }
    }

    ///<summary>
    ///Animation length
    ///</summary>
    public float Length {
      // The length comes only from the position curve.
      get {
        return this.position.Length;
      }
    }

    #region public methods
    public void AddEvent(float time, string name) {
      events.Add(new Event {
        name = name,
        time = time
      });
    }

    /// <summary>
    /// Keys position and rotation at the same time; the returned index comes from the rotation
    /// curve.
    /// </summary>
    public int AddKey(float time, Transform transform) {
      position.AddKey(time, transform.localPosition);
      return rotation.AddKey(time, transform.localRotation);
    }

    public Event FindEvent(string name) {
      return events.Find(candidate => candidate.name.Equals(name));
    }

    public Event FindEventLast(string name) {
      return events.FindLast(candidate => candidate.name.Equals(name));
    }

    public float GetEndTime() {
      // A goal takes priority over a hoop hit, and the end falls 0.15 s after it; when neither
      // exists, an error is logged and 0.5 is returned.
      Event evt = FindEvent(GOAL) ?? FindEvent(HIT_HOOP);
      if (evt != null) {
        return evt.time + 0.15f;
      }
      else {
        Debug.LogError("GetEndTime() error.  " + this.name);
        return 0.5f;
      }
    }

    public Event GetFirstCollisionEvent() {
      Event evt = null;
      // Events are searched in list order, not time order. If none matches, the loop leaves the
      // last event in the list, so null comes back only for an empty list.
      for (int i = 0; i < events.Count; i++) {
        evt = events[i];
        if (evt.name == HIT_HOOP || evt.name == GOAL || evt.name == HIT_GROUND) {
          break;
        }
      }
      if (evt == null) {
        Debug.LogError("collision event is not exists.");
      }
      return evt;
    }

    ///<summary>
    ///Get the time that the ball does not belong to the shooter.
    ///</summary>
    public Event GetLooseEvent() {
      // The priority is the last hoop hit, then the last rebound, then the last goal, then the
      // first ground hit.
      Event evt = FindEventLast(HIT_HOOP) ?? FindEventLast(REBOUND) ?? FindEventLast(GOAL) ?? FindEvent(HIT_GROUND);
      if (evt == null) {
        Debug.LogError("loose event is not exists.");
      }
      return evt;
    }

    public Vector3 GetPosition(float time, bool mirror) {
      var position = this.position.Evaluate(time);
      if (mirror) {
        position.x = -position.x;
      }
      return position;
    }

    public Vector3 GetPosition(float time, Vector3 curPos, bool mirror) {
      var position = GetPosition(time, mirror);
      // The offset between curPos and the recorded start fades linearly to zero by the first
      // collision. Example: curPos 0.4 above the start with the collision at 1.0 s puts the ball
      // 0.3 above the curve at 0.25 s, and exactly on it from 1.0 s on.
      var hoopTime = GetFirstCollisionEvent().time;
      var t = Mathf.InverseLerp(0, hoopTime, time);
      var startPos = GetStartPosition(mirror);
      var error = curPos - startPos;
      var fadedError = Vector3.Lerp(error, Vector3.zero, t);
      return position + fadedError;
    }

    public Event GetReboundEvent() {
      Event evt = FindEvent(REBOUND);
      if (evt == null) {
        Event hitHoop = FindEventLast(HIT_HOOP);
        float time = hitHoop == null ? 0 : hitHoop.time;
        // Scans consecutive key pairs starting from the last hoop hit, or from time 0, and takes
        // the first key at height 3.05 or above whose next key drops below it.
        for (int i = 1; i < position.KeyCount; i++) {
          float keyTime = position.GetKeyTime(i - 1);
          if (keyTime >= time) {
            Vector3 value = position[i - 1];
            if (value.y >= 3.05f) {
              if (position[i].y < 3.05f) {
                evt = new Event {
                  name = REBOUND,
                  time = keyTime
                };
                // The new event is appended to the asset's list, so later calls find it through
                // FindEvent; if no such drop exists, null is returned.
                events.Add(evt);
                Debug.Log("add rebound event.");
                break;
              }
            }
          }
        }
      }
      return evt;
    }

    public Quaternion GetRotation(float time, bool mirror) {
      var quaternion = rotation.Evaluate(time);
      if (mirror) {
        // Only the y Euler angle is negated; the x and z angles are kept.
        Vector3 euler = quaternion.eulerAngles;
        euler.y = -euler.y;
        quaternion = Quaternion.Euler(euler);
      }
      return quaternion;
    }

    public Vector3 GetStartPosition(bool mirror) {
      return GetPosition(0, mirror);
    }
    #endregion
    /// <summary>
    /// 事件类型
    /// </summary>
    [Serializable]
    public class Event {
      public string name;
      public float time;
    }
  }
}
