using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityStandIn;
using Xunit;

// The tests share the stand-in's one scene, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The jobs that need no scene: curves, the material cache, patrol routes, generator spots.</summary>
public class ScriptTests
{
    public ScriptTests() => Host.Clear();

    /// <summary>What the game prints while the action runs.</summary>
    public static string Output(Action action)
    {
        var was = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        try { action(); Host.Flush(); }
        finally { Console.SetOut(was); }
        return text.ToString();
    }

    [Fact]
    public void EasingGivesTheFiveCurvesAndLinearForAnUnknownName()
    {
        Assert.Equal(0.3f, Easing.easing(Easing.Linear, 0.3f));
        Assert.Equal(0.25f, Easing.easing(Easing.CubicOut, 0.5f), 4);
        Assert.Equal(0.812f, Easing.easing(Easing.CubicIn, 0.5f), 3);
        Assert.Equal(0f, Easing.easing(Easing.ElasticIn, 0f), 4);
        Assert.Equal(1f, Easing.easing(Easing.ElasticIn, 1f), 2);
        Assert.Equal(0.9996f, Easing.easing(Easing.SinInOut, 1f), 4);
        Assert.Equal(0.3f, Easing.easing("bounce", 0.3f));
    }

    [Fact]
    public void MaterialFactoryCachesOneMaterialPerShaderUntilDisposed()
    {
        Host.LoadShader("Hidden/Post FX/Bloom");
        var factory = new MaterialFactory();
        Material bloom = factory.Get("Hidden/Post FX/Bloom");
        Assert.Same(bloom, factory.Get("Hidden/Post FX/Bloom"));
        Assert.Equal("PostFX - Bloom", bloom.name);
        Assert.Equal(HideFlags.DontSave, bloom.hideFlags);
        Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Missing"));

        factory.Dispose();
        Assert.True(bloom == null);
        Material again = factory.Get("Hidden/Post FX/Bloom");
        Assert.NotSame(bloom, again);
        Assert.True(again != null);
    }

    /// <summary>A 3 x 3 grid with every inner wall open: the centre and the edge cells are hubs,
    /// each corner a one-cell branch.</summary>
    static Node[,] OpenGrid()
    {
        var grid = new Node[3, 3];
        for (int x = 0; x < 3; x++)
            for (int y = 0; y < 3; y++)
            {
                var n = grid[x, y] = new Node(new Vector2(x, y));
                if (y == 2) n.AddWall(new Wall(x, y, 1));
                if (x == 2) n.AddWall(new Wall(x, y, 2));
                if (y == 0) n.AddWall(new Wall(x, y, 4));
                if (x == 0) n.AddWall(new Wall(x, y, 8));
            }
        return grid;
    }

    [Fact]
    public void PatrolRoutesStepBetweenNeighboursUseEveryConnectionAndAreDrawn()
    {
        UnityEngine.Random.InitState(3);
        var grid = OpenGrid();
        var creator = new PathCreator(grid, 2);
        var routes = creator.GetPaths();

        var steps = routes.SelectMany(r => r.Zip(r.Skip(1), (a, b) => (a, b))).ToList();
        Assert.All(steps, s => Assert.Equal(1f, (s.a - s.b).x * (s.a - s.b).x + (s.a - s.b).y * (s.a - s.b).y));
        // Every open side of a hub is walked: four from the centre, two more from each edge cell.
        var walked = steps.Select(s => (s.a + s.b) / 2).Distinct().Count();
        Assert.Equal(12, walked);

        string drawn = Output(() => creator.DebugDraw(grid));
        Assert.Equal(steps.Count, drawn.Split('\n').Count(l => l.StartsWith("DrawLine")));
        Assert.Contains("RGBA(0.000, 1.000, 0.000, 1.000)", drawn);

        // Walled off from (1,0), the corner (0,0) is a dead end: its route comes back to (0,1).
        grid = OpenGrid();
        grid[0, 0].AddWall(new Wall(0, 0, 2));
        grid[1, 0].AddWall(new Wall(1, 0, 8));
        var route = new PathCreator(grid, 2).GetPaths().Single(r => r.Contains(new Vector2(0, 0)));
        int end = route.IndexOf(new Vector2(0, 0));
        Assert.Equal(new Vector2(0, 1), route[end - 1]);
        Assert.Equal(new Vector2(0, 1), route[end + 1]);
    }

    [Fact]
    public void GeneratorSpotsAvoidTheCentreLinesAndStandMoreThanTwoCellsApart()
    {
        UnityEngine.Random.InitState(5);
        var spots = Generator.GetPositions(new Node[9, 9], 4);

        Assert.Equal(4, spots.Count);
        Assert.All(spots, p => Assert.True(p.x != 4 && p.y != 4));
        foreach (var a in spots)
            foreach (var b in spots.Where(b => !b.Equals(a)))
                Assert.True(Mathf.Abs(a.x - b.x) > 2 || Mathf.Abs(a.y - b.y) > 2);
    }
}
