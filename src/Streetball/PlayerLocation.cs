/*
 * Moves a player's transform each frame in one of two modes. With no animation set, it integrates
 * the state velocity, deflects the step away from nearby players and passes the result through the
 * match's MakeSureInside. With a PlayerAnimation set by OnStateChanged, it replays the clip's root
 * motion from the state position, scaled per axis and drifted by the state velocity, and pushes
 * neighbours along the step. Agents get an extra pass that fades out the gap between the transform
 * at the state change and the new state position. PredictPosition and PredictBallPosition reuse
 * the same math for any time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Streetball {
  public class PlayerLocation : MonoBehaviour {
    /// <summary>
    /// Base turn rate in degrees per second; OnStateChanged can raise animTurnSpeed above it but
    /// never below.
    /// </summary>
    const float turn_speed = 380;

    public IPlayerController player;
    public IMatchManager match;

    /// <summary>
    /// Neighbours used for collision deflection and pushing; this class only reads the list.
    /// </summary>
    public List<IPlayerController> closedPlayers = new List<IPlayerController>();
    /// <summary>
    /// Unsmoothed position; non-agents copy it straight to the transform, agents smooth toward it.
    /// </summary>
    public Vector3 position = Vector3.zero;
    public bool checkCollision = true;
    public bool turnByFollow = true;

    /// <summary>
    /// Degrees per second actually turned in the last frame, which PlayerAnimator divides by
    /// animTurnSpeed for its turn parameter.
    /// </summary>
    public float turnSpeed;    
    public Vector3 velocity;
    public float animTurnSpeed;
    public float yaw;

    public float smoothTimeV = 0.2f;
    public float smoothTimeA = 0.13f;


    //待移动值
    Vector3 errorPos = Vector3.zero;
    //待四维插值误差
    Vector3 startPos = Vector3.zero;
    //平滑差值计时器
    float smoothTimer = 0;


    bool isWaitForToStop;
    bool isPickingup;

    PlayerAnimation animation_;
    PlayerAnimation.Event fireEvent;

    /// <summary>
    /// Match time of the last state change; root-motion time and agent smoothing both count from
    /// it.
    /// </summary>
    float animationTime;

    void Awake() {
    }

    #region algorithm
    Vector3 CaculateBallPosition(float time) {
      if (animation_ == null) {
        Debug.LogWarning("animation null.");
        return transform.position;
      }
      // The ball is placed at the simulated root, offset by the clip's ball curve scaled by model
      // size and turned by the state yaw.
      Vector3 bodypos = CaculateRootPosition(time);
      var t = time - animationTime;
      Vector3 ballPos = animation_.GetBallPosition(t, player.ModelScale());
      return VectorEx.LocalToWorldPoint(bodypos, player.StateYaw(), ballPos);
    }

    /// <summary>
    /// 模拟动画播放，计算指定时间的根坐标
    /// </summary>
    Vector3 CaculateRootPosition(float time) {
      if (animation_ == null) {
        Debug.LogWarning("animation null.");
        return transform.position;
      }
      // Time since the state change; the clip applies its own speed and clamp, while the velocity
      // drift keeps growing linearly.
      float t = time - animationTime;
      Vector3 pos = animation_.GetRootPosition(t);
      Vector3 movement = player.StateVelocity() * t;//移动的偏差

      Vector3 transition = pos;
      Vector3 scale = player.StateRootScale();
      transition.x *= scale.x;
      transition.y *= scale.y;
      transition.z *= scale.z;
      // Before the fire event, the horizontal gap between the scaled and raw root offset is stored
      // on each call; after it, the raw offset plus the stored gap is used, so horizontal scaling
      // stops growing once the action fires while height is still scaled. Example: scale x 1.2 and
      // pos.x 1.0 before firing stores 0.2, so pos.x 1.5 after firing gives 1.7 rather than 1.8.
      if(fireEvent!=null)
      {
        if (t > fireEvent.Time)
        {
          transition = pos + errorPos;
          transition.y *= scale.y;
        }
        else
        {
          errorPos = (transition - pos).YZero();
        }


      }


      // The offset is rotated by the state yaw and added to the state position, then the drift is
      // added and the whole is passed through MakeSureInside.
      Vector3 startPoint = VectorEx.LocalToWorldPoint(player.StatePosition(), player.StateYaw(), transition);
      return match.MakeSureInside(startPoint + movement, isWaitForToStop, isPickingup);
    }

    void FixedDeltaUpdateLocation() {
      velocity = player.StateVelocity();
      float t = match.CurrentTime() - animationTime;
      Vector3 pos = CaculateRootPosition(match.CurrentTime());
      // Neighbours are pushed along this frame's step from the current transform to the new root
      // position.
      if (checkCollision) {
        var vector = pos - transform.position;
        PushClosedPlayers(transform.position, vector);
      }
      position = pos;
      if (player.IsAgent()) {
        // For agents, the horizontal position starts at the transform position captured at the
        // state change and fades onto the computed path over smoothTimeA seconds; the height is
        // used unsmoothed.
        var smoothed = VectorEx.TrackDamp(startPos, player.StatePosition(), position.YZero(), smoothTimeA, ref smoothTimer);
        smoothed.y = position.y;
        transform.position = smoothed;
      }
      else {
        transform.position = position;
      }
      // The clip's root rotation is applied on top of a yaw that turns toward the state yaw at
      // animTurnSpeed. Example: turning from 0 toward 90 at 380 with a 0.02 s frame moves 7.6
      // degrees, and turnSpeed reads 380.
      Quaternion rot = animation_.GetRootRotation(t);
      float angleY = Mathf.MoveTowardsAngle(yaw, player.StateYaw(), animTurnSpeed * Time.deltaTime);

      turnSpeed = (angleY - yaw) / Time.deltaTime;
      yaw = angleY;
      transform.forward = rot * VectorEx.FromYaw(angleY);
    }

    void FixedDeltaUpdate() {
      velocity = player.StateVelocity();
      Vector3 move = velocity * Time.deltaTime;
      if (checkCollision) {
        // Removes the part of the step that heads into nearby players before it is applied.
        move = ForecastCollision(position, move);
      }
      position += move;
      position = match.MakeSureInside(position);
      if (player.IsAgent()) {
        // This overload can replace velocity with the remaining gap divided by frame time when the
        // player is nearly still, so the facing below turns toward that catch-up motion.
        var smoothed = VectorEx.TrackDamp(startPos, player.StatePosition(), position.YZero(), smoothTimeV, ref smoothTimer, ref velocity);
        smoothed.y = position.y;
        transform.position = smoothed;

        float dir = player.StateYaw();
        // With turnByFollow set, faces the direction of travel once speed is above 1 unit per
        // second; otherwise faces the state yaw.
        if (turnByFollow && velocity.magnitude > 1) {
          dir = VectorEx.Yaw(velocity);
        }
        //角度差
        float angleY = Mathf.MoveTowardsAngle(yaw, dir, turn_speed * Time.deltaTime);
        turnSpeed = (angleY - yaw) / Time.deltaTime;
        yaw = angleY;
        transform.rotation = Quaternion.Euler(0, yaw, 0);
      }
      else {
        transform.position = position;
        float angleY = Mathf.MoveTowardsAngle(yaw, player.StateYaw(), turn_speed * Time.deltaTime);
        turnSpeed = (angleY - yaw) / Time.deltaTime;
        yaw = angleY;
        transform.rotation = Quaternion.Euler(0, yaw, 0);
      }
    }

    Vector3 ForecastCollision(Vector3 from, Vector3 vector) {
      Vector3 v1 = vector;
      v1.y = 0;

      // A player with no neighbours, or with a purely vertical step, moves unchanged.
      if (closedPlayers.Count <= 0 || v1.sqrMagnitude <= 0) {
        return vector;
      }
      foreach (IPlayerController ctrl in closedPlayers) {
        Vector3 targetLoc = ctrl.GetPosition() - from;
        targetLoc.y = 0;
        //方向相反
        if (Vector3.Dot(v1, targetLoc) <= 0) {
          continue;
        }
        //移动矢量减掉碰撞矢量
        v1 -= Vector3.Project(v1, targetLoc);
        //通知碰撞
        ctrl.OnCollision(player);
        player.OnCollision(ctrl);
      }
      //保留原始Y坐标
      v1.y = vector.y;
      return v1;
    }

    /// <summary>
    /// Instead of deflecting this player, moves each enabled neighbour ahead of the step by the
    /// full horizontal step, writing to that neighbour's PlayerLocation.position.
    /// </summary>
    void PushClosedPlayers(Vector3 from, Vector3 vector) {
      var v1 = vector;
      v1.y = 0;
      if (closedPlayers.Count <= 0 || v1.sqrMagnitude <= 0) {
        return;
      }
      foreach (IPlayerController ctrl in closedPlayers) {
        Vector3 targetLoc = ctrl.GetPosition() - from;
        targetLoc.y = 0;
        //方向相反
        if (Vector3.Dot(v1, targetLoc) <= 0 || !ctrl.IsEnable()) {
          continue;
        }
        var loc = ctrl.GetLocation();
        loc.position += v1;
        //通知碰撞
        ctrl.OnCollision(player);
        player.OnCollision(ctrl);
      }
    }
    #endregion

    /// <summary>
    /// Must run on each state change before Update uses the new animation. It captures the current
    /// facing and transform position as the smoothing start, and resets the clock and the smoothing
    /// timer.
    /// </summary>
    public void OnStateChanged(PlayerAnimation anim) {
      this.yaw = VectorEx.Yaw(transform.forward);
      position = player.StatePosition();
      this.animation_ = anim;
      this.animTurnSpeed = turn_speed;

      this.animationTime = match.CurrentTime();
      startPos = transform.position;
      smoothTimer = 0;

      if (animation_ == null) {
        this.fireEvent = null;
      } else {
        // Speed is set before FindEvent, so fireEvent.Time is already in playback seconds.
        animation_.speed = player.StateSpeed();
        this.fireEvent = animation_.FindEvent(PlayerAnimation.FIRE);

        // The turn must finish within 90% of the time to the fire event, or of the clip length
        // when there is none. Example: 120 degrees with fire at 0.5 s needs 120 / 0.45 ≈ 267,
        // which is below 380, so 380 is kept.
        float motionTotalTime = fireEvent != null ? fireEvent.Time * 0.9f : animation_.length * 0.9f;
        Vector3 dir = VectorEx.FromYaw(player.StateYaw());
        float changeAngle = Vector3.Angle(transform.forward, dir);
        this.animTurnSpeed = Mathf.Max(changeAngle / motionTotalTime, turn_speed);
      }
    }

    public Vector3 PredictBallPosition(float time) {
      if (animation_ != null) {
        return CaculateBallPosition(time);
      }
      // Without an animation, the position is extrapolated linearly from the state's own time and
      // position, and the ball is taken to be at that point.
      float t = time - player.StateTime();
      Vector3 pos = player.StatePosition() + player.StateVelocity() * t;
      return match.MakeSureInside(pos, isWaitForToStop, isPickingup);
    }

    public Vector3 PredictPosition(float time) {
      if (animation_ != null) {
        return CaculateRootPosition(time);
      }
      float t = time - player.StateTime();
      Vector3 pos = player.StatePosition() + player.StateVelocity() * t;
      return match.MakeSureInside(pos, isWaitForToStop, isPickingup);
    }

    /// <summary>
    /// Puts the player at a position and facing with no velocity and moves the transform at once;
    /// the animation and the timers are left as they are.
    /// </summary>
    public void Reset(Vector3 pos, float dir) {
      position = pos;
      yaw = dir;
      velocity = Vector3.zero;
      transform.position = position;
      transform.rotation = Quaternion.Euler(0, yaw, 0);
    }

    void Update() {
      if (player == null || !player.IsReady()) {
        return;
      }
      // Picks the mode every frame: free movement with no animation, root-motion replay otherwise.
      if (animation_ == null) {
        FixedDeltaUpdate();
      } else {
        FixedDeltaUpdateLocation();
      }
    }
  }
}
