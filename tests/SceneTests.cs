/*
 * Builds the maze scene through Scene.Maze and drives it only with the example's text commands
 * (goto, wait, press, type, hold), then checks the level's layout, doors, keypads, generators,
 * numbers station, sentries, next level, occlusion and, on a separate wheel scene, the motion
 * amount. xUnit makes a new instance for each test, so every test starts from its own scene,
 * seeded the same way and already advanced 0.1 s. Helpers read MazeGen's private fields by
 * reflection and walk to a generator to type its code. Calm takes sentries out of play for the
 * tests that are not about them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.Characters.FirstPerson;
using UnityStandIn;
using Xunit;
using static ScriptTests;

/// <summary>The scene jobs, on the scene that the example builds, through the example's commands.</summary>
public class SceneTests
{
    readonly Scene s;

    public SceneTests()
    {
        // A fixed seed makes the scene's random choices repeat from run to run, so fixed positions
        // and counts can be asserted.
        UnityEngine.Random.InitState(7);
        s = Scene.Maze();
        // Advances the new scene 0.1 s before any test looks at it.
        Do("wait 0.1");
    }

    void Do(string line) => Program.Command(s, line);

    /// <summary>
    /// Invariant formatting keeps a decimal point such as 4.7 from being written "4,7" under a
    /// culture that uses commas.
    /// </summary>
    void GoTo(Vector3 p) => Do(FormattableString.Invariant($"goto {p.x} {p.y} {p.z}"));

    /// <summary>
    /// Reads a non-public instance field of s.maze; a missing name makes GetField give null and the
    /// call then throws, and a wrong T fails the cast.
    /// </summary>
    T Private<T>(string field) => (T)typeof(MazeGen).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.maze);

    Door Door(string field) => Private<GameObject>(field).GetComponent<Door>();

    /// <summary>Walks up to the generator, opens its keypad and types the code.</summary>
    void Enter(ActivateGen gen, string code)
    {
        // This is the spot where the keypad test sees the E prompt appear.
        GoTo(gen.transform.position + new Vector3(2, 4.7f, 0));
        Do("wait 0.1");
        Do("press e");
        Do("type " + code);
    }

    void RunAll()
    {
        // string.Concat joins the int digits into the code to type, for example {4, 2} becomes
        // "42".
        foreach (var gen in s.Generators.ToList()) Enter(gen, string.Concat(gen.password));
        Do("wait 0.1");
    }

    /// <summary>Runs every generator; then the exit is unlocked and opens as the player comes near.</summary>
    void ExitOpensOnceAllRun(Door exit, string counter, float nearZ)
    {
        // counter is the expected indicator text, such as "2 / 2"; nearZ is taken 7 short of the
        // exit's z, as 693 for the exit at 700.
        RunAll();
        Assert.Equal(counter, s.maze.indicator.text);
        Assert.False(exit.locked);
        GoTo(new Vector3(112, 0, nearZ));
        // A second is enough for the panels to finish moving; the door test sees them part-way
        // open at 0.4 s and fully open by 0.9 s.
        Do("wait 1");
        // The door stands at x 112, and its left panel goes from 115.5 when shut to 122.5 when
        // open.
        Assert.Equal(122.5f, exit.doorLeft.transform.position.x, 3);
    }

    /// <summary>For the jobs that are not about sentries: one is kept, still and far away, and
    /// the others are taken out of the level.</summary>
    GameObject Calm()
    {
        // Expects at least one sentry: with none, all[0] throws.
        var all = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (var e in all.Skip(1)) UnityEngine.Object.Destroy(e);
        // Both the controller and the agent are switched off, so the kept sentry neither thinks
        // nor walks.
        all[0].GetComponent<AIController>().enabled = all[0].GetComponent<NavMeshAgent>().enabled = false;
        all[0].transform.position = new Vector3(0, 0, -500);
        return all[0];
    }

    static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 0.01f;

    /// <summary>
    /// Counts the set bits among the four lowest of walls; for example walls 11 (binary 1011) gives
    /// 3.
    /// </summary>
    static int Walls(Node n) => Enumerable.Range(0, 4).Count(bit => (n.walls >> bit & 1) == 1);

    [Fact]
    public void TheLevelIsAFullyConnectedMazeWithItsRoomsDoorsGeneratorsAndSentries()
    {
        var grid = Private<Node[,]>("nodeGrid");
        // A cell with three walls would have a single way out, so this rules out dead ends.
        Assert.All(grid.Cast<Node>(), n => Assert.True(Walls(n) < 3));
        var reached = new HashSet<Vector2> { new Vector2(0, 0) };
        var open = new Queue<Vector2>(reached);
        // Each side is its wall bit and the cell step it leads to: bit 1 to +y, 2 to +x, 4 to -y
        // and 8 to -x.
        var sides = new[] { (1, 0, 1), (2, 1, 0), (4, 0, -1), (8, -1, 0) };
        while (open.Count > 0)
        {
            var c = open.Dequeue();
            foreach (var (bit, dx, dy) in sides)
            {
                var next = c + new Vector2(dx, dy);
                // Only the current cell's wall bit is checked; reached.Add returns false for a
                // cell already seen, so each cell is queued once.
                if ((grid[(int)c.x, (int)c.y].walls & bit) == 0 && next.x >= 0 && next.y >= 0 && next.x < 5 && next.y < 5 && reached.Add(next))
                    open.Enqueue(next);
            }
        }
        // Reaching all 25 cells of the 5 by 5 grid from (0, 0) means every cell connects.
        Assert.Equal(25, reached.Count);
        // Cell (2, 0) is open on its -y side and cell (2, 4) on its +y side, at either end of the
        // middle column.
        Assert.Equal(0, grid[2, 0].walls & 4);
        Assert.Equal(0, grid[2, 4].walls & 1);
        Assert.Equal(4, s.maze.GetNeighbors(new Vector2(2, 2)).Count);

        // One piece per cell plus two more: 25 + 2 here, as 49 + 2 on the next level.
        Assert.Equal(27, s.Pieces.Count(p => p.name.StartsWith("Tunnel")));
        // Cells are 56 apart, so x 112 is the middle column and z -56 is one step before the first
        // row.
        Assert.True(Near(new Vector3(112, 0, -56), s.Pieces.Single(p => p.name.StartsWith("Tunnel 13")).transform.position));
        Assert.InRange(s.Doors.Count(), 3 + 1, 3 + 9);
        Assert.True(Door("currentExit").locked && Door("nextEntrance").locked);
        // 70 / 255 is how a byte channel of 70 reads once a Color32 becomes a Color.
        Assert.Equal(70 / 255f, Door("currentExit").doorLeft.GetComponent<Renderer>().material.color.r, 3);
        Assert.Equal(2, s.Generators.Count());
        // No generator stands within 1 of x 106.4 (112 - 5.6), and none at z 112.
        Assert.All(s.Generators, g => Assert.True(Mathf.Abs(g.transform.position.x - 112 + 5.6f) > 1 && g.transform.position.z != 112));
        // One sentry for each of MazeGen's paths.
        Assert.Equal(Private<List<List<Vector2>>>("paths").Count, GameObject.FindGameObjectsWithTag("Enemy").Length);
        Assert.True(Near(new Vector3(112, 0, -72.8f), s.player.transform.position));
        // The indicator counts running generators over the total.
        Assert.Equal("0 / 2", s.maze.indicator.text);
    }

    [Fact]
    public void ADoorOpensForThePlayerOrASentryAndClosesWhenAllHaveLeftWhileALockedOneStaysShut()
    {
        var sentry = Calm();
        var door = s.Doors.First(d => d.transform.position.z == -28);
        // The player stops 8 short of the door at z -28; the Output lambda collects the printed
        // speaker lines.
        string played = Output(() => { GoTo(new Vector3(112, 0, -36)); Do("wait 0.4"); });
        Assert.Contains("[speaker] Door(Clone): door", played);
        // After 0.4 s the left panel lies strictly between shut (115.5) and open (122.5).
        Assert.InRange(door.doorLeft.transform.position.x, 115.6f, 122.4f);
        Do("wait 0.5");
        Assert.Equal(122.5f, door.doorLeft.transform.position.x, 3);
        // Open panels sit 10.5 each side of x 112: 122.5 and 101.5.
        Assert.Equal(101.5f, door.doorRight.transform.position.x, 3);

        GoTo(new Vector3(112, 0, -72.8f));
        // The sentry stands 8 past the door while the player is back at the start, so the sentry
        // alone keeps it open.
        sentry.transform.position = new Vector3(112, 0, -20);
        Do("wait 1");
        Assert.Equal(122.5f, door.doorLeft.transform.position.x, 3);
        sentry.transform.position = new Vector3(0, 0, 500);
        Do("wait 1");
        // With both away, a second closes the door back to 115.5.
        Assert.Equal(115.5f, door.doorLeft.transform.position.x, 3);

        // A door turned 0 degrees slides its panels apart along z.
        var straight = s.Doors.First(d => d.transform.rotation.eulerAngles.y == 0);
        // Standing at the door's own spot puts the player right inside it.
        GoTo(straight.transform.position + new Vector3(0, 2, 0));
        Do("wait 1");
        Assert.Equal(straight.transform.position.z + 10.5f, straight.doorLeft.transform.position.z, 3);
        Assert.Equal(straight.transform.position.z - 10.5f, straight.doorRight.transform.position.z, 3);

        var locked = Door("nextEntrance");
        // Three short of a locked door, its left panel stays at the shut 115.5.
        GoTo(locked.transform.position + new Vector3(0, 2, -3));
        Do("wait 1");
        Assert.Equal(115.5f, locked.doorLeft.transform.position.x, 3);
    }

    [Fact]
    public void TheKeypadOpensOnEPushesBackOnAWrongCodeAndRunsTheGeneratorOnTheRightOne()
    {
        Calm();
        var gen = s.Generators.First();
        string code = string.Concat(gen.password);
        GoTo(gen.transform.position + new Vector3(2, 4.7f, 0));
        Do("wait 0.1");
        // The E prompt shows once the player stands beside the generator.
        Assert.True(gen.eUI.activeSelf);
        Do("press e");
        Assert.True(gen.keyUI.activeSelf);
        Assert.False(Host.CursorLocked);

        Vector3 before = s.player.transform.position;
        // Any wrong entry works: "000000", or "111111" when the code is itself "000000"; the
        // printed output then includes the right code.
        Assert.Contains(code, Output(() => Do("type " + (code == "000000" ? "111111" : "000000"))));
        Do("wait 0.3");
        Assert.False(s.player.GetComponent<RigidbodyFirstPersonController>().enabled);
        // After 0.3 s control is off and the player has been pushed more than 5 away; 0.3 s later
        // control returns.
        Assert.True((s.player.transform.position - before).magnitude > 5);
        Do("wait 0.3");
        Assert.True(s.player.GetComponent<RigidbodyFirstPersonController>().enabled);
        Assert.False(gen.activated);

        Assert.Contains("[speaker] Generator(Clone): generator hum", Output(() => Do("type " + code)));
        Assert.True(gen.activated);
        Assert.False(gen.keyUI.activeSelf);
        Assert.True(Host.CursorLocked);
        // Emission is turned on in the renderer's own material, while the generator's shared
        // genMat stays without it.
        Assert.True(gen.rend.material.IsKeywordEnabled("_EMISSION"));
        Assert.False(gen.genMat.IsKeywordEnabled("_EMISSION"));
        // Once the generator runs, E no longer opens the keypad.
        Do("press e");
        Assert.False(gen.keyUI.activeSelf);
    }

    [Fact]
    public void TheExitUnlocksOnlyOnceEveryGeneratorRunsAndThenOpens()
    {
        Calm();
        var exit = Door("currentExit");
        var first = s.Generators.First();
        Enter(first, string.Concat(first.password));
        Do("wait 0.1");
        // One of two running leaves the exit locked.
        Assert.Equal("1 / 2", s.maze.indicator.text);
        Assert.True(exit.locked);

        ExitOpensOnceAllRun(exit, "2 / 2", 245);
    }

    [Fact]
    public void TheStationReadsTheNearestCodeDigitByDigitLouderNearby()
    {
        Calm();
        string far = Output(() => Do("wait 2"));
        // Far away, a digit plays at a volume below 1, such as 0.35.
        Assert.Matches(@"Numbers station\(Clone\): \d at volume 0\.", far);

        var gen = s.Generators.Last();
        GoTo(gen.transform.position + new Vector3(0, 4.7f, 0));
        var heard = Output(() => Do("wait 10")).Split('\n')
            .Where(l => l.Contains("[speaker] Numbers station")).Select(l => l.Split(": ")[1]).ToList();
        // The first line is skipped because it may have started before the move; every later one
        // plays at full volume.
        Assert.All(heard.Skip(1), l => Assert.EndsWith("at volume 1.00", l));
        // A sting line becomes "|", any other the digit at the start of its clip name, so the code
        // must appear whole between two stings.
        string digits = string.Concat(heard.Skip(1).Select(l => l.StartsWith("sting") ? "|" : l[0].ToString()));
        Assert.Contains("|" + string.Concat(gen.password) + "|", digits);

        // Once it runs, the station reads the other generator's code, from its first digit even
        // when that code is shorter than the one cut off; once both run, it falls silent.
        var other = s.Generators.First();
        // A two-digit code, shorter than the one being read, shows that reading restarts at its
        // first digit.
        other.password = new[] { 4, 2 };
        Enter(gen, string.Concat(gen.password));
        heard = Output(() => Do("wait 6")).Split('\n')
            .Where(l => l.Contains("[speaker] Numbers station")).Select(l => l.Split(": ")[1]).ToList();
        digits = string.Concat(heard.Select(l => l.StartsWith("sting") ? "|" : l[0].ToString()));
        Assert.StartsWith("42|42|", digits);
        Enter(other, "42");
        // With both generators running, five seconds pass with no station line.
        Assert.DoesNotContain("Numbers station", Output(() => Do("wait 5")));
    }

    [Fact]
    public void ASentryWalksItsRouteAndChasesThePlayerInSightButNotThroughWalls()
    {
        var ai = GameObject.FindGameObjectWithTag("Enemy").GetComponent<AIController>();
        var agent = ai.GetComponent<NavMeshAgent>();
        int start = ai.travelIndex;
        // Waits in steps of 0.02 s, up to 500 steps (10 s), for the sentry to move on to its next
        // point.
        for (int i = 0; i < 500 && ai.travelIndex == start; i++) Do("wait 0.02");
        Assert.NotEqual(start, ai.travelIndex);
        Vector2 reached = ai.points[start];
        // Route points are cell coordinates; times 56 they give world positions, with walkError as
        // the allowed miss.
        Assert.True((ai.transform.position - new Vector3(reached.x, 0, reached.y) * 56).magnitude < ai.walkError);
        Do("wait 0.5");
        // The modulo wraps travelIndex back to the route's first point after the last one.
        var next = ai.points[ai.travelIndex % ai.points.Count];
        Assert.True(Near(new Vector3(next.x, 0, next.y) * 56, agent.destination));

        // Inside the rock beside the cell, where a wall stands between the two.
        Vector3 cell = new Vector3(reached.x, 0, reached.y) * 56;
        // Half a cell's width plus some (17.5 on x and z) from the cell's centre.
        GoTo(cell + new Vector3(17.5f, 0, 17.5f));
        // From there playerHit must exceed the sentry's first distance.
        Assert.True(ai.playerHit() > ai.distance[0]);

        // Six in front on z, in plain view; one 0.02 s step is enough to start the chase.
        GoTo(ai.transform.position + new Vector3(0, 0, 6));
        string chased = Output(() => Do("wait 0.02"));
        Assert.Contains("[speaker] Sentry(Clone): chase", chased);
        Assert.True(Near(s.player.transform.position, agent.destination));
    }

    [Fact]
    public void ACaughtPlayerFacesTheSentryFadesOutAndIsPutBackAtTheStart()
    {
        var sentry = GameObject.FindGameObjectWithTag("Enemy");
        // The player starts 2 from the sentry on z, close enough to be caught.
        GoTo(sentry.transform.position + new Vector3(0, 0, -2));
        Do("wait 0.5");
        var fade = s.player.GetComponent<Player>().canvas;
        // Half a second in, the fade is under way but not complete.
        Assert.InRange(fade.alpha, 0.3f, 0.9f);
        Vector3 toSentry = (sentry.transform.position - s.player.transform.position).normalized;
        // The player's forward is the unit vector toward the sentry, within 0.01.
        Assert.True((s.player.transform.forward - toSentry).magnitude < 0.01f);
        Do("wait 0.7");
        // The catch puts the player at Tunnel 13's centre (112, 0, -56), not at the opening spot
        // -72.8.
        Assert.True(Near(new Vector3(112, 0, -56), s.player.transform.position));
        Do("wait 1.2");
        // The range lets alpha end a little below zero.
        Assert.InRange(fade.alpha, -0.02f, 0f);
    }

    [Fact]
    public void TheAirlockBuildsANextLevelTwoCellsWiderWhoseExitOpensInTurn()
    {
        Calm();
        RunAll();
        var oldExit = Door("currentExit");
        var next = Door("nextEntrance");
        // Going past the exit at z 280 starts the next level.
        GoTo(new Vector3(112, 0, 280));
        Do("wait 0.1");

        // The next level is two cells wider, 7 by 7, and needs three generators.
        Assert.Equal(7, s.maze.Size);
        Assert.Equal("0 / 3", s.maze.indicator.text);
        Assert.True(oldExit.locked);
        Assert.False(next.locked);
        Assert.Equal(49 + 2, s.Pieces.Count(p => p.name.StartsWith("Tunnel")));
        // The first level's entrance door at z -28 no longer exists.
        Assert.DoesNotContain(s.Doors, d => d.transform.position.z == -28);
        // Every new generator lies beyond z 308.
        Assert.All(s.Generators, g => Assert.True(g.transform.position.z > 308));

        var exit = Door("currentExit");
        Assert.Equal(700f, exit.transform.position.z, 3);
        Assert.True(exit.locked);
        // The new exit needs all three running before it opens.
        ExitOpensOnceAllRun(exit, "3 / 3", 693);
    }

    [Fact]
    public void OcclusionHidesThePiecesAndShowsAgainThoseInView()
    {
        // Two seconds let occlusion settle before sampling.
        Do("wait 2");
        var room = s.Pieces.Single(p => p.name.StartsWith("Tunnel 13")).GetComponent<Renderer>();
        var far = s.Pieces.Single(p => p.name.StartsWith("Tunnel") && Near(p.transform.position, new Vector3(0, 0, 224))).GetComponent<Renderer>();
        var door = s.Doors.First(d => d.transform.position.z == -28);
        int seen = 0, panels = 0;
        for (int i = 0; i < 20; i++)
        {
            Do("wait 0.02");
            seen += room.enabled ? 1 : 0;
            panels += door.doorLeft.activeSelf ? 1 : 0;
            Assert.False(far.enabled);
        }
        // Over 20 frames of 0.02 s, the start piece and the near door's panel may each be hidden
        // in one frame at most.
        Assert.InRange(seen, 19, 20);
        Assert.InRange(panels, 19, 20);
        // The far corner piece at (0, 0, 224) stays hidden in every frame, and fewer than half of
        // all pieces are shown.
        Assert.True(s.Pieces.Count(p => p.GetComponent<Renderer>().enabled) < s.Pieces.Count() / 2);
    }

    [Fact]
    public void TheWheelsSpinSetsItsMotionAmountClampedToAQuarter()
    {
        var wheel = Scene.Wheel();
        var motion = wheel.wheel.GetComponent<Renderer>();
        int id = Shader.PropertyToID("_MotionAmount");
        // Half a second of up gives 0.096; two seconds reach the 0.25 limit, and down for 6
        // reaches -0.25.
        Program.Command(wheel, "hold up 0.5");
        Assert.Equal(0.096f, motion.material.GetFloat(id), 3);
        Program.Command(wheel, "hold up 2");
        Assert.Equal(0.25f, motion.material.GetFloat(id));
        Program.Command(wheel, "hold down 6");
        Assert.Equal(-0.25f, motion.material.GetFloat(id));
        // Reading .material gave the renderer its own copy, so it is not the factory's shared
        // object.
        Assert.NotSame(motion.sharedMaterial, wheel.factory.Get("Hidden/Post FX/Motion Vectors"));
    }
}
