/*
 * Static helpers for flat, yaw-based vector math. They convert between yaw angles in degrees and
 * forward vectors, snap directions to 8, 16 or 24 headings, move points between a yaw frame and
 * world space, and test whether a point lies in a sector. They also provide rate-based lerps and a
 * timed fade that settles a follower onto a moving target. Yaw is measured about the up axis from
 * Vector3.forward and is positive toward +x, clockwise seen from above.
 */
using System;
using UnityEngine;

/// <summary>
/// 提供对 Vector 的扩展方法
/// </summary>
public static class VectorEx
{
    /// <summary>
    /// Snaps to the nearest of 16 headings 22.5 degrees apart, with sector 0 covering 348.75 to
    /// 11.25. Example: 30 degrees gives (int)(18.75 / 22.5) + 1 = 1, which is 22.5 degrees.
    /// </summary>
    public static Vector3 Format16Dir(Vector3 input)
    {
        if (input.sqrMagnitude <= 0)
        {
            return Vector3.zero;
        }

        Vector3 normalized = input.normalized;
        float angle = SignedAngle(Vector3.forward, normalized, Vector3.up);
        if (angle < 0)
        {
            angle = 360.0f + angle;
        }

        int sector = 0;
        if (angle > 11.25f && angle <= 348.75f)
        {
            sector = ((int)((angle - 11.25f) / 22.5f)) + 1;
        }

        return FromYaw(sector * 22.5f).normalized;
    }

    /// <summary>
    /// Snaps to 24 headings 15 degrees apart. Example: 100 degrees gives (int)(92.5 / 15) + 1 = 7,
    /// which is 105 degrees.
    /// </summary>
    public static Vector3 Format24Dir(Vector3 input)
    {
        if (input.sqrMagnitude <= 0)
        {
            return Vector3.zero;
        }

        Vector3 normalized = input.normalized;
        //带方向的角度值
        float angle = SignedAngle(Vector3.forward, normalized, Vector3.up);
        if (angle < 0)
        {
            angle = 360.0f + angle;
        }

        int sector = 0;
        if (angle > 7.5f && angle <= 352.5f)
        {
            sector = ((int)((angle - 7.5f) / 15.0f)) + 1;
        }

        return FromYaw(sector * 15).normalized;
    }

    /// <summary>
    /// Rounds each flat component of the unit vector, so splits fall where a component passes 0.5.
    /// Axis sectors are therefore 60 degrees wide and diagonal sectors 30. A purely vertical input
    /// becomes zero.
    /// </summary>
    public static Vector3 Format8Dir(Vector3 input)
    {
        if (input.sqrMagnitude <= 0)
        {
            return Vector3.zero;
        }
        input.y = 0;
        input.Normalize();
        input.x = Mathf.Clamp(input.x, -1.0f, 1.0f);
        input.x = Mathf.Round(input.x);
        input.z = Mathf.Clamp(input.z, -1.0f, 1.0f);
        input.z = Mathf.Round(input.z);
        return input.normalized;
    }

    /// <summary>
    /// Wraps by whole turns into 0 to 360: -30 becomes 330, and 360 itself is kept.
    /// </summary>
    public static float FormatYaw(float value)
    {
        while (value < 0.0f)
        {
            value += 360.0f;
        }
        while (value > 360.0f)
        {
            value -= 360.0f;
        }
        return value;
    }

    public static Vector3 FromYaw(float value)
    {
        return Quaternion.Euler(0, value, 0) * Vector3.forward;
    }

    /// <summary>
    /// 根据目标做线性差值,没有0.5秒的限制
    /// </summary>
    public static float Lerp(float curV, float targetV, float duration, float velocityGen = 2f)
    {
        // Covers a fraction velocityGen × duration of the gap without clamping. Example: from 0
        // toward 10 with a duration of 0.1 gives 2, and with a duration above 0.5 the result
        // passes the target.
        return curV + (targetV - curV) * velocityGen * duration;
    }

    /// <summary>
    /// 根据目标做线性差值,没有0.5秒的限制
    /// </summary>
    public static Vector3 Lerp(this Vector3 curPos, Vector3 target, float duration, float velocityGen = 2f)
    {
        return new Vector3(
        Lerp(curPos.x, target.x, duration, velocityGen),
        Lerp(curPos.y, target.y, duration, velocityGen),
        Lerp(curPos.z, target.z, duration, velocityGen));
    }

    /// <summary>
    /// Rotates root by yaw and adds point; WorldToLocalPoint with the same point and yaw returns
    /// root.
    /// </summary>
    public static Vector3 LocalToWorldPoint(Vector3 point, float yaw, Vector3 root)
    {
        return Quaternion.Euler(0, yaw, 0) * root + point;
    }

    public static Vector3 LocalToWorldVector(float yaw, Vector3 root)
    {
        return Quaternion.Euler(0, yaw, 0) * root;
    }

    /// <summary>
    /// point 是否在扇形范围内
    /// </summary>
    public static bool PointInArc(Vector3 point, float radius, float angle, float yaw, Vector3 from)
    {
        // This is a flat test. A point at exactly the radius passes, but the angle check is
        // strict: a yaw of 0 with an angle of 90 accepts local yaws strictly between -45 and 45.
        point.y = 0;
        from.y = 0;
        if (Vector3.Distance(point, from) > radius)
        {
            return false;
        }
        float pointYaw = Yaw(WorldToLocalPoint(from, yaw, point));
        float halfAngle = angle / 2f;
        if (-halfAngle < pointYaw && pointYaw < halfAngle)
        {
            return true;
        }
        return false;
    }

    public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
    {
        float unsignedAngle = Vector3.Angle(from, to);
        // Mathf.Sign returns 1 for zero, so parallel or opposite vectors give 0 or +180.
        float sign = Mathf.Sign(Vector3.Dot(axis, Vector3.Cross(from, to)));
        return unsignedAngle * sign;
    }

    public static Vector2 ToVector2(this Vector3 source)
    {
        // Maps x and z onto a Vector2's x and y; ToVector3 maps them back with y set to 0.
        return new Vector2(source.x, source.z);
    }

    public static Vector3 ToVector3(this Vector2 source)
    {
        return new Vector3(source.x, 0, source.y);
    }

    /// <summary>
    /// Returns the target plus the starting offset, startPos minus startTargetPos, faded linearly
    /// to zero over smoothTime. The fraction uses elapsedTime before it advances, so the first call
    /// returns the full offset. Example: a 1 m offset with smoothTime 0.2 at 0.1 s elapsed leaves
    /// 0.5 m. Past smoothTime, the target is returned and the timer stops.
    /// </summary>
    public static Vector3 TrackDamp(Vector3 startPos, Vector3 startTargetPos, Vector3 currentTargetPos,
        float smoothTime, ref float elapsedTime)
    {
        if(elapsedTime> smoothTime)
        {
            return currentTargetPos;
        }
        float  tempT = Mathf.InverseLerp(0, smoothTime, elapsedTime);
        elapsedTime += Time.deltaTime;
        Vector3 error = Vector3.Lerp(startPos - startTargetPos, Vector3.zero, tempT);
        return currentTargetPos + error;
    }

    /// <summary>
    /// 跟随算法，推进计时 elapsedTime，并且预测下一帧的速度
    /// </summary>
    public static Vector3 TrackDamp(Vector3 startPos, Vector3 startTargetPos, Vector3 currentTargetPos,
        float smoothTime, ref float elapsedTime,ref Vector3 velocity)
    {
        if (elapsedTime > smoothTime)
        {
            return currentTargetPos;
        }
        float tempT = Mathf.InverseLerp(0, smoothTime, elapsedTime);
        elapsedTime += Time.deltaTime;
        Vector3 error = Vector3.Lerp(startPos - startTargetPos, Vector3.zero, tempT);
        // When a gap over 0.1 units remains but velocity is under 0.1, velocity is replaced by the
        // gap divided by frame time.
        if(error.sqrMagnitude>0.01f && velocity.sqrMagnitude< 0.01f)
        {
            velocity = error / Time.deltaTime;
        }

        return currentTargetPos + error;
    }

    public static Vector3 WorldToLocalPoint(Vector3 point, float yaw, Vector3 root)
    {
        return Quaternion.Euler(0, -yaw, 0) * (root - point);
    }

    /// <summary>
    /// 从 Vector 到偏移角
    /// </summary>
    public static float Yaw(Vector3 source)
    {
        // Returns -180 to 180; a zero or vertical vector gives 0.
        Vector3 from = Vector3.forward;
        Vector3 to = source.YZero();//投影到平面
        return SignedAngle(from, to.normalized, Vector3.up);
    }

    public static Vector3 YZero(this Vector3 source)
    {
        return new Vector3(source.x, 0, source.z);
    }
}
