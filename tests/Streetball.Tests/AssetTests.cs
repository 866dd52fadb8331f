/*
 * Tests the curve, vector and animation asset code: keyed curves, VectorEx snapping and yaw
 * helpers, TrackDamp blending, and ShootAnimation and PlayerAnimation assets built through
 * ScriptableObject.CreateInstance. Only the TrackDamp test runs an engine frame, and it does so to
 * set Time.deltaTime.
 */
using Streetball;
using UnityEngine;
using Xunit;

public class AssetTests
{
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
    }

    [Fact]
    public void CurvesKeepKeysInOrderAndEvaluateBetweenThem()
    {
        var curve = new Vector3Curve();
        curve.AddKey(1, new Vector3(2, 4, 6));
        // Time 0 added after time 1 goes in front, so AddKey returns index 0.
        Assert.Equal(0, curve.AddKey(0, Vector3.zero));
        Assert.Equal(new[] { 0f, 1f }, curve.GetAllKeyTimes());
        Near(new Vector3(2, 4, 6), curve.GetAllKeyValues()[1]);
        // Halfway to (2,4,6) gives (1,2,3); time 5, past the last key, gives that key's value.
        Near(new Vector3(1, 2, 3), curve.Evaluate(0.5f));
        Near(new Vector3(2, 4, 6), curve.Evaluate(5));
        Assert.Equal(1, curve.Length);

        var rotations = new QuaternionCurve();
        Assert.Equal(Quaternion.identity, rotations.Evaluate(0));
        rotations.AddKey(0, Quaternion.Euler(0, 90, 0));
        Assert.Equal(Quaternion.Euler(0, 90, 0), rotations[0]);
    }

    [Fact]
    public void VectorHelpersSnapDirectionsAndMeasureYaw()
    {
        // (0.9,0,1.1) snaps to the diagonal of the eight directions; the 16 and 24 direction forms
        // snap 20 to 22.5 and -17 to -15 degrees.
        Near(new Vector3(1, 0, 1).normalized, VectorEx.Format8Dir(new Vector3(0.9f, 0, 1.1f)));
        Near(VectorEx.FromYaw(22.5f), VectorEx.Format16Dir(VectorEx.FromYaw(20)));
        Near(VectorEx.FromYaw(-15), VectorEx.Format24Dir(VectorEx.FromYaw(-17)));
        // (3,1,0) points along +x, yaw 90, with y ignored.
        Assert.Equal(90, VectorEx.Yaw(new Vector3(3, 1, 0)), 3);
        Assert.Equal(350, VectorEx.FormatYaw(-10));
        // Local forward turned by yaw 90 is +x; added to (1,0,1) it gives (2,0,1).
        var world = VectorEx.LocalToWorldPoint(new Vector3(1, 0, 1), 90, Vector3.forward);
        Near(new Vector3(2, 0, 1), world);
        Near(Vector3.forward, VectorEx.WorldToLocalPoint(new Vector3(1, 0, 1), 90, world));
    }

    [Fact]
    public void PointInArcLooksAheadOfFrom()
    {
        var from = new Vector3(1, 0, 1);
        // A point one unit along yaw 30 from from is inside; the same point behind from, or three
        // units out, is not.
        Assert.True(VectorEx.PointInArc(from + VectorEx.FromYaw(30), 2, 90, 30, from));
        Assert.False(VectorEx.PointInArc(from - VectorEx.FromYaw(30), 2, 90, 30, from));
        Assert.False(VectorEx.PointInArc(from + VectorEx.FromYaw(30) * 3, 2, 90, 30, from));
    }

    [Fact]
    public void TrackDampBlendsTheStartErrorAway()
    {
        // RunFrame sets Time.deltaTime to 0.1; with a 0.2 blend time the second call leaves half
        // the start error, (0.5,0,0).
        Time.RunFrame(0.1f);
        float elapsed = 0;
        var velocity = Vector3.zero;
        var start = new Vector3(1, 0, 0);
        Near(new Vector3(1, 0, 0), VectorEx.TrackDamp(start, Vector3.zero, Vector3.zero, 0.2f, ref elapsed, ref velocity));
        Near(new Vector3(10, 0, 0), velocity);
        Near(new Vector3(0.5f, 0, 0), VectorEx.TrackDamp(start, Vector3.zero, Vector3.zero, 0.2f, ref elapsed));
        // Past the 0.2 blend time no error is left, so the result is the third argument.
        elapsed = 0.3f;
        Near(new Vector3(0, 0, 5), VectorEx.TrackDamp(start, Vector3.zero, new Vector3(0, 0, 5), 0.2f, ref elapsed));
    }

    static ShootAnimation Shot()
    {
        var shot = ScriptableObject.CreateInstance<ShootAnimation>();
        var ball = new GameObject("ball").transform;
        // Keys 0 to 5 keep x at 1, put z at the key time and add 10 degrees of yaw per key.
        float[] heights = { 2, 4, 3.5f, 3.2f, 3.1f, 2 };
        for (int i = 0; i < heights.Length; i++)
        {
            ball.localPosition = new Vector3(1, heights[i], i);
            ball.localRotation = Quaternion.Euler(0, 10 * i, 0);
            shot.AddKey(i, ball);
        }
        shot.AddEvent(2, ShootAnimation.HIT_HOOP);
        shot.AddEvent(5, ShootAnimation.HIT_GROUND);
        return shot;
    }

    [Fact]
    public void ShootAnimationMirrorsAndBlendsItsError()
    {
        var shot = Shot();
        Assert.Equal(5, shot.Length);
        Near(new Vector3(-1, 4, 1), shot.GetPosition(1, true));
        // At time 1 the (3,2,0) error shifts the path by (1,0,0); by the hoop hit at 2 none of it
        // remains.
        Near(new Vector3(2, 4, 1), shot.GetPosition(1, new Vector3(3, 2, 0), false));
        Near(new Vector3(1, 3.5f, 2), shot.GetPosition(2, new Vector3(3, 2, 0), false));
        // Mirroring negates x and flips yaw, so the 20 degrees at time 2 reads as -20.
        Near(VectorEx.FromYaw(-20), shot.GetRotation(2, true) * Vector3.forward);
        Assert.Equal(2.15f, shot.GetEndTime(), 3);
        Assert.Equal(ShootAnimation.HIT_HOOP, shot.GetFirstCollisionEvent().name);
        Assert.Equal(ShootAnimation.HIT_HOOP, shot.GetLooseEvent().name);
        Assert.False(shot.HasGoal);
    }

    [Fact]
    public void ReboundIsWhereTheBallFallsBelowTheRimAfterTheLastHoopHit()
    {
        var shot = Shot();
        var rebound = shot.GetReboundEvent();
        // After the hoop hit at 2 the heights run 3.5, 3.2, 3.1, 2; the rebound falls on the key
        // at time 4.
        Assert.Equal(4, rebound.time);
        // Assert.Same shows the event is stored and reused, not rebuilt on each call.
        Assert.Same(rebound, shot.FindEvent(ShootAnimation.REBOUND));
        Assert.Same(rebound, shot.GetReboundEvent());
    }

    [Fact]
    public void PlayerAnimationRunsAtItsSpeedWithinItsLength()
    {
        var anim = ScriptableObject.CreateInstance<PlayerAnimation>();
        anim.name = "pa_dunk";
        anim.length = 2;
        anim.position.AddKey(0, Vector3.zero);
        anim.position.AddKey(2, new Vector3(0, 0, 4));
        anim.ballPosition.AddKey(0, new Vector3(0, 1, 0));
        anim.ballPosition.AddKey(2, new Vector3(0, 3, 0));
        anim.rotation.AddKey(0, Quaternion.identity);
        anim.rotation.AddKey(2, Quaternion.Euler(0, 90, 0));
        anim.events.Add(new PlayerAnimation.Event { name = PlayerAnimation.FIRE, time = 1 });
        anim.speed = 2;
        Assert.Equal("dunk", anim.AnimName);
        // Speed 2 doubles curve time: 0.5 reads the curve at 1, and 5 is held at the length 2.
        Near(new Vector3(0, 0, 2), anim.GetRootPosition(0.5f));
        Near(new Vector3(0, 0, 4), anim.GetRootPosition(5));
        Near(new Vector3(0, 4, 0), anim.GetBallPosition(0.5f, 2));
        Assert.Equal(Quaternion.Euler(0, 90, 0), anim.GetRootRotation(1));
        var fire = anim.FindEvent(PlayerAnimation.FIRE);
        // The event at curve time 1 is reported at 0.5 seconds.
        Assert.Equal(0.5f, fire.Time);
        Near(new Vector3(0, 0, 2), fire.GetRootPosition());
    }
}
