// The host's part, no more: builds what the editor's scene would hold (a match, two players and a
// placeholder animation asset) and runs it at 30 frames a second on the stand-in engine.
// Usage: dotnet run --project example -- HOST PORT [SECONDS]
using System;
using System.Globalization;
using System.Threading;
using Streetball;
using UnityEngine;

public static class Example
{
    /// <summary>
    /// Wires the scene by hand: one match on the given endpoint with two players, channel 1 with
    /// isAgent false and channel 2 with isAgent true, both sharing the one placeholder animation.
    /// Nothing connects here; the connection is left to MatchManager.Start.
    /// </summary>
    public static MatchManager Build(string host, int port)
    {
        // placeholder for the animation art: a name and a length, no curves
        PlayerAnimation shoot = ScriptableObject.CreateInstance<PlayerAnimation>();
        shoot.name = "anim_shoot";
        shoot.length = 1;
        MatchManager match = new GameObject("Match").AddComponent<MatchManager>();
        match.host = host;
        match.port = port;
        match.players = new[] { Player(1, false, shoot), Player(2, true, shoot) };
        return match;
    }

    /// <summary>
    /// Builds the hierarchy the scripts look up. PlayerLocation sits on the root, where Join finds
    /// it with GetComponent. Animator and PlayerAnimator sit on a child named Model, found with
    /// GetComponentInChildren. The states' lengths and loop flags are declared through
    /// Animator.AddState, and shoot is the only state that does not loop.
    /// </summary>
    private static PlayerController Player(uint channel, bool isAgent, PlayerAnimation animation)
    {
        GameObject player = new GameObject("Player" + channel);
        player.AddComponent<PlayerLocation>();
        GameObject model = new GameObject("Model");
        model.transform.parent = player.transform;
        Animator animator = model.AddComponent<Animator>();
        animator.AddState("idle", 1, true);
        animator.AddState("run", 0.8f, true);
        animator.AddState("shoot", 1, false);
        animator.AddState("dribble", 0.5f, true);
        model.AddComponent<PlayerAnimator>();
        PlayerController controller = player.AddComponent<PlayerController>();
        controller.channel = channel;
        controller.isAgent = isAgent;
        controller.speedDribble = 4;
        // PlayerController.Update looks up each incoming state's animation in this list by
        // AnimName.
        controller.animations.Add(animation);
        return controller;
    }

    public static void Main(string[] args)
    {
        // A missing HOST or PORT throws IndexOutOfRangeException, and a PORT that is not an
        // integer throws FormatException.
        MatchManager match = Build(args[0], int.Parse(args[1]));
        // SECONDS is parsed with the invariant culture, so a decimal point always works. Without
        // SECONDS, seconds * 30 overflows to infinity, so only closed input ends the loop.
        float seconds = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : float.MaxValue;
        bool inputClosed = false;
        // A background thread drains standard input and sets inputClosed when it reaches end of
        // stream, such as from a closed pipe. The frame loop checks that flag before each frame.
        // Because the thread is a background thread, it does not keep the process alive after Main
        // returns.
        new Thread(() =>
        {
            while (Console.ReadLine() != null)
            {
            }
            inputClosed = true;
        }) { IsBackground = true }.Start();
        // Runs up to seconds * 30 frames; for example, SECONDS 2.5 gives frames 1 to 75.
        for (int frame = 1; !inputClosed && frame <= seconds * 30; frame++)
        {
            // Each frame advances the clock by a fixed 1/30 s whatever the real elapsed time; the
            // 33 ms sleep only paces the loop near real time.
            Time.RunFrame(1 / 30f);
            // Prints every tenth frame, which is three times per simulated second.
            if (frame % 10 == 0)
            {
                foreach (PlayerController player in match.players)
                {
                    Print(player);
                }
            }
            Thread.Sleep(33);
        }
    }

    private static void Print(PlayerController player)
    {
        // Until the first state arrives and the handshake is done, the State accessors would
        // dereference a null state, so they are read only after this check. Animator floats that
        // were never set read as 0 from GetFloat.
        if (!player.IsReady())
        {
            Console.WriteLine($"player {player.channel}: waiting for its state");
            return;
        }
        PlayerLocation location = player.GetLocation();
        Animator animator = player.GetComponentInChildren<Animator>();
        Console.WriteLine($"player {player.channel}: position {player.GetPosition()} yaw {location.yaw:F1} state {player.StateStateName()}"
            + $" moveForward {animator.GetFloat("moveForward"):F2} moveRight {animator.GetFloat("moveRight"):F2} turn {animator.GetFloat("turn"):F2}");
    }
}
