/*
 * Drives a two-player match from Example.Build against a local GameServer, running frames by hand
 * at 30 per second. Each test sends a JSON state through the server, waits until the player holds
 * it, then runs frames and checks positions, the animator and the captured console output.
 */
using System;
using System.IO;
using System.Threading;
using Streetball;
using UnityEngine;
using Xunit;

// The match as the example builds it, against the stand-in server, frames run on the stand-in engine.
public class MatchTests : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();
    readonly GameServer server = new GameServer(0);
    readonly MatchManager match;
    readonly PlayerController player;
    readonly PlayerController agent;

    public MatchTests()
    {
        Console.SetOut(TextWriter.Synchronized(log));
        match = Example.Build("localhost", server.Port);
        player = match.players[0];
        agent = match.players[1];
        NetworkTests.WaitFor(() => Frames(1) && server.SendState("0 {}") > 0);
        Thread.Sleep(100);
    }

    public void Dispose()
    {
        // RunFrame only updates enabled behaviours, so disabling these keeps this match from
        // moving during later tests' frames.
        match.enabled = false;
        foreach (var p in match.players)
        {
            p.enabled = p.GetLocation().enabled = p.GetComponentInChildren<PlayerAnimator>().enabled = false;
        }
        server.Dispose();
        Console.SetOut(console);
    }

    static bool Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Time.RunFrame(1 / 30f);
        }
        return true;
    }

    void Send(PlayerController to, string state)
    {
        // Every state gets speed 1 and radiusScale 1 ahead of the test's fields, after the channel
        // number.
        server.SendState(to.channel + " {\"speed\":1,\"radiusScale\":1," + state + "}");
        NetworkTests.WaitFor(() => Frames(1) && to.IsReady());
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.02f, $"expected {expected}, got {actual}");
    }

    [Fact]
    public void PlayerRunsAlongItsVelocityAndStopsAtTheCourtsEdge()
    {
        Send(player, "\"position\":{\"z\":5},\"velocity\":{\"x\":3},\"yaw\":90");
        // 30 frames are one second at 3 per second along x, and yaw 90 faces +x.
        Frames(30);
        Near(new Vector3(3, 0, 5), player.GetPosition());
        Near(new Vector3(1, 0, 0), player.transform.forward);
        Near(new Vector3(6, 0, 5), player.GetLocation().PredictPosition(2));
        // A prediction at 9 is held at the court's edge, x 7.5.
        Near(new Vector3(7.5f, 0, 5), player.GetLocation().PredictBallPosition(9));
        Frames(60);
        // 60 more frames would carry the player to x 9; the edge holds it at 7.5.
        Near(new Vector3(7.5f, 0, 5), player.GetPosition());
    }

    [Fact]
    public void CloserPlayerInTheWayMakesItSlidePast()
    {
        Send(agent, "\"position\":{\"x\":0.5,\"z\":5.3}");
        Frames(10);
        Send(player, "\"position\":{\"z\":5},\"velocity\":{\"x\":2}");
        Frames(5);
        // With the agent at (0.5,0,5.3) in its path, the player is pushed to lower z and stays
        // short of x 0.3.
        Assert.True(player.GetPosition().z < 4.95f && player.GetPosition().x < 0.3f, player.GetPosition().ToString());
        Assert.Contains("player 1 collided with player 2", log.ToString());
        Assert.Contains("player 2 collided with player 1", log.ToString());
    }

    [Fact]
    public void AgentIsSmoothedFromItsOldPlace()
    {
        Send(agent, "\"position\":{\"x\":3,\"z\":6}");
        // Right after the state arrives the agent is still at the origin; 3 frames later it is
        // partway, and by 9 it has reached (3,0,6).
        Near(Vector3.zero, agent.GetPosition());
        Frames(3);
        Assert.InRange(agent.GetPosition().x, 0.5f, 2.5f);
        Frames(6);
        Near(new Vector3(3, 0, 6), agent.GetPosition());
    }

    [Fact]
    public void AnimationMovesThePlayerByItsScaledRootCurve()
    {
        var shoot = player.animations[0];
        shoot.position.AddKey(0, Vector3.zero);
        shoot.position.AddKey(1, new Vector3(1, 0, 2));
        shoot.ballPosition.AddKey(0, Vector3.up);
        Send(player, "\"position\":{\"z\":5},\"animation\":\"shoot\",\"rootScale\":{\"x\":2,\"y\":1,\"z\":1}");
        Frames(15);
        // 15 frames are 0.5 s: the curve's (0.5,0,1), with x doubled by rootScale, plus z 5 gives
        // (1,0,6); at the curve's end (1,0,2) becomes (2,0,7), with the ball 1 higher.
        Near(new Vector3(1, 0, 6), player.GetPosition());
        Near(new Vector3(2, 0, 7), player.GetLocation().PredictPosition(match.CurrentTime() + 0.5f));
        Near(new Vector3(2, 1, 7), player.GetLocation().PredictBallPosition(match.CurrentTime() + 0.5f));
    }

    [Fact]
    public void AnimatorFollowsTheStateAndReportsItsEnd()
    {
        Send(player, "\"stateName\":\"shoot\",\"mask\":\"dribble\",\"transition\":0.2,\"velocity\":{\"x\":2}");
        var animator = player.GetComponentInChildren<Animator>();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("shoot"));
        Assert.True(animator.IsInTransition(0));
        Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("dribble"));
        Assert.Equal(1, animator.GetLayerWeight(1));
        Frames(1);
        // Velocity (2,0,0) with no yaw is sideways to a player facing +z, so only moveRight
        // changes.
        Assert.Equal((0f, 0.5f, 0f), (animator.GetFloat("moveForward"), animator.GetFloat("moveRight"), animator.GetFloat("turn")));
        Assert.DoesNotContain("animation shoot ended", log.ToString());
        Frames(30);
        Assert.Contains("player 1: animation shoot ended", log.ToString());
        // Once the shoot animation ends, the dribble mask's layer weight drops to 0.
        Assert.Equal(0, animator.GetLayerWeight(1));
        player.GetComponentInChildren<PlayerAnimator>().OnAnimEvent("Base.fire");
        Assert.Contains("player 1: event fire", log.ToString());
    }

    [Fact]
    public void CourtHoldsPlayersInsideAndOnTheThreePointArc()
    {
        var court = new GameObject().AddComponent<MatchManager>();
        // Disabled so RunFrame never updates this bare court.
        court.enabled = false;
        // Points are held to x within 7.5 and z from 0 to 11, and y is kept.
        Near(new Vector3(7.5f, 1, 11), court.MakeSureInside(new Vector3(9, 1, 12)));
        Near(new Vector3(-7.5f, 0, 0), court.MakeSureInside(new Vector3(-8, 0, -1), false, false));
        // The second flag pulls a point beyond the three-point arc in to it, z 8.325 on the centre
        // line; the third pushes a point inside out to it; points already on the allowed side
        // stay.
        Near(new Vector3(0, 0, 8.325f), court.MakeSureInside(new Vector3(0, 0, 10), true, false));
        Near(new Vector3(0, 0, 8.325f), court.MakeSureInside(new Vector3(0, 0, 3), false, true));
        Near(new Vector3(1, 0, 3), court.MakeSureInside(new Vector3(1, 0, 3), true, false));
        Near(new Vector3(0, 0, 10), court.MakeSureInside(new Vector3(0, 0, 10), false, true));
    }
}
