/*
 * Holds baked root motion for one player action as a ScriptableObject asset: the clip length,
 * named timed events, and curves for root position, root rotation and ball position relative to
 * the feet. Each curve lookup takes playback time in seconds, multiplies it by the runtime speed
 * and clamps it to the clip length before evaluating. FindEvent and FindEventLast attach the asset
 * to the event they return, so the event can convert its clip time into playback time and sample
 * the curves at that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Streetball
{
  /// <summary>
  /// 动态创建 PlayerAnimation
  /// </summary>
  [CreateAssetMenu(menuName = "Player Animation")]
  public class PlayerAnimation : ScriptableObject
  {
    public const string BLOCK_START = "blockstart";
    public const string BLOCK_END = "blockend";
    public const string FIRE = "fire";
    public const string CANCEL = "cancel";
    public const string PASS = "pass";
    public const string COLLSION = "collision";
    public const string RIM_START = "rim_start";
    public const string RIM_END = "rim_end";
    public const string CLUTCH = "clutch";
    public const string BREAK_DELAY = "break_delay";
    public const string BREAK_FAKE = "break_fake";
    public const string BALLIN = "ballin";

    // effect events:
    public const string EFF_JUMP = "eff_jump";
    public const string EFF_LANDING = "eff_landing";
    public const string EFF_STEP = "eff_step";
    public const string EFF_REBOUND = "eff_rebound";
    public const string EFF_DUNK = "eff_dunk";
    public const string EFF_RIM_END = "eff_rim_end";
    public const string EFF_FAKE = "eff_fake";

    // length of the animation
    public float length;

    // event list
    public List<Event> events = new List<Event>();

    // position curve, include ballPos
    public Vector3Curve position = new Vector3Curve();
    public QuaternionCurve rotation = new QuaternionCurve();

    /// <summary>
    /// Ball offset from the feet in clip units, scaled per model by GetBallPosition.
    /// </summary>
    public Vector3Curve ballPosition = new Vector3Curve();

    /// <summary>
    /// Playback rate set at runtime and not saved with the asset; 2 means the clip plays in half
    /// its length.
    /// </summary>
    [NonSerialized]
    public float speed = 1.0f;

    public string AnimName
    {
      // Drops everything up to the first underscore, so "shoot_layup" gives "layup"; a name with
      // no underscore is returned whole, since IndexOf returns -1 and the substring starts at 0.
      get { return name.Substring(name.IndexOf("_") + 1); }
    }

    public Event FindEvent(string name)
    {
      // Sets the back-reference on the shared event object, which the event's Time and curve
      // helpers need; if none matches, null is returned.
      Event evt = events.Find(candidate => candidate.name.Equals(name));
      if (evt != null)
      {
        evt.anim = this;
      }
      return evt;
    }

    public Event FindEventLast(string name)
    {
      Event evt = events.FindLast(candidate => candidate.name.Equals(name));
      if (evt != null)
      {
        evt.anim = this;
      }
      return evt;
    }

    /// <summary>
    /// 得到指定时间的球相对脚底坐标
    /// </summary>
    public Vector3 GetBallPosition(float time, float scale)
    {
      // Converts playback time back to clip time before clamping; with speed 2, a time of 0.3
      // samples the clip at 0.6.
      time = Mathf.Clamp(time * speed, 0, length);
      return ballPosition.Evaluate(time) * scale;
    }

    /// <summary>
    /// 得到指定时间的动画位移
    /// </summary>
    public Vector3 GetRootPosition(float time)
    {
      time = Mathf.Clamp(time * speed, 0, length);
      return position.Evaluate(time);
    }

    /// <summary>
    /// 得到指定时间的动画偏移
    /// </summary>
    public Quaternion GetRootRotation(float time)
    {
      time = Mathf.Clamp(time * speed, 0, length);
      return rotation.Evaluate(time);
    }


    /// <summary>
    /// 动作事件
    /// </summary>
    [Serializable]
    public class Event
    {
      public string name;
      public float time;

      /// <summary>
      /// Not saved; filled by FindEvent or FindEventLast, and the curve helpers below need it set.
      /// </summary>
      [NonSerialized]
      public PlayerAnimation anim;

      public string AnimName
      {
        get { return anim.AnimName; }
      }

      public float Time
      {
        get
        {
          if (anim == null)
          {
            return time;
          }
          else
          {
            // Gives the event moment in playback seconds: clip time 0.6 with speed 2 gives 0.3,
            // and the curve helpers multiply it back to 0.6.
            return time / anim.speed;
          }
        }
      }

      public Vector3 GetBallPosition(float scale)
      {
        return anim.GetBallPosition(Time, scale);
      }

      public Vector3 GetRootPosition()
      {
        return anim.GetRootPosition(Time);
      }

      public Quaternion GetRootRotation()
      {
        return anim.GetRootRotation(Time);
      }
    }
  }

}
