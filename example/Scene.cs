// Plays the Unity editor's part: builds in code what the game's scene and prefabs held, with the
// real scripts of src/ on the Unity stand-in of stubs/. Every visible thing is a blank placeholder:
// a MeshRenderer with a plain material.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityStandardAssets.Characters.FirstPerson;
using UnityStandIn;

public class Scene
{
    /// <summary>The cell size, the one AIController multiplies by.</summary>
    public const float Cell = 56f;
    const float Half = Cell / 2, Lane = 7f;

    public GameObject player;
    public MazeGen maze;
    public GameObject wheel;
    public MaterialFactory factory;
    Material plain;

    Scene()
    {
        Host.Clear();
        plain = new Material(Host.LoadShader("Standard"));
    }

    /// <summary>The maze scene: the player, the HUD and the maze with its prefabs, Size 5.</summary>
    public static Scene Maze()
    {
        var s = new Scene();
        s.player = new GameObject("Player") { tag = "Player" };
        s.player.AddComponent<Rigidbody>().mass = 10f;
        var controller = s.player.AddComponent<RigidbodyFirstPersonController>();
        controller.movementSettings.ForwardSpeed = controller.movementSettings.BackwardSpeed = controller.movementSettings.StrafeSpeed = 20f;
        s.player.AddComponent<BoxCollider>().size = new Vector3(2, 4, 2);
        var view = s.Child(s.player, "Camera", new Vector3(0, 0.8f, 0));
        view.AddComponent<Camera>();
        view.AddComponent<RealtimeOcclution>();
        s.player.AddComponent<Player>().canvas = s.Child(s.player, "Fade", Vector3.zero).AddComponent<CanvasGroup>();

        var root = new GameObject("Maze");
        var navMesh = root.AddComponent<NavMeshSurface>();
        s.maze = root.AddComponent<MazeGen>();
        s.maze.Size = 5;
        s.maze.scale = Cell;
        s.maze.navMesh = navMesh;
        s.maze.playerReference = s.player;
        s.maze.indicator = new GameObject("HUD").AddComponent<Text>();
        s.maze.tunnels = new GameObject[14];
        for (int i = 0; i < 14; i++)
            s.maze.tunnels[i] = i < 3 ? s.Tunnel(i) : i < 6 ? s.Tunnel(i, south: true) : i < 9 ? s.Tunnel(i, south: true, west: true)
                : i < 13 ? s.Tunnel(i, south: true, north: true) : s.Tunnel(i, north: true, east: true, south: true);
        s.maze.door = s.Door();
        s.maze.generator = s.Generator();
        s.maze.sentry = s.Sentry();
        s.maze.noise = s.Station();
        s.maze.gameController = s.Prefab("GameController", "GameMaster");
        s.maze.gameController.AddComponent<GameMaster>();
        root.AddComponent<OcclutionCleanup>();
        return s;
    }

    /// <summary>The post-processing example: a wheel whose spin drives its motion vector material.</summary>
    public static Scene Wheel()
    {
        var s = new Scene();
        s.factory = new MaterialFactory();
        Host.LoadShader("Hidden/Post FX/Motion Vectors");
        s.wheel = new GameObject("Wheel");
        s.wheel.AddComponent<Rigidbody>();
        var rend = s.wheel.AddComponent<MeshRenderer>();
        rend.sharedMaterial = s.factory.Get("Hidden/Post FX/Motion Vectors");
        var controller = s.wheel.AddComponent<ExampleWheelController>();
        controller.acceleration = 20f;
        controller.motionVectorRenderer = rend;
        return s;
    }

    GameObject Prefab(string name, string tag = "Untagged")
    {
        var g = Host.Prefab(name);
        g.tag = tag;
        g.AddComponent<MeshRenderer>().sharedMaterial = plain;
        return g;
    }

    GameObject Child(GameObject parent, string name, Vector3 at)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = at;
        return g;
    }

    static void Box(GameObject g, Vector3 center, Vector3 size, bool trigger = false)
    {
        var box = g.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
    }

    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>A cell: a floor, rock in the four corners around lanes to the cell's edges, and a
    /// wall across each closed side's lane at the edge (sides as seen at rotation 0).</summary>
    GameObject Tunnel(int index, bool north = false, bool east = false, bool south = false, bool west = false)
    {
        var g = Prefab("Tunnel " + index);
        Box(g, new Vector3(0, -7, 0), new Vector3(Cell, 2, Cell));
        float rock = Half - Lane, at = Lane + rock / 2;
        foreach (var (x, z) in new[] { (1, 1), (1, -1), (-1, 1), (-1, -1) })
            Box(g, new Vector3(x * at, 2, z * at), new Vector3(rock, 16, rock));
        if (north) Box(g, new Vector3(0, 2, Half - 0.5f), new Vector3(2 * Lane, 16, 1));
        if (south) Box(g, new Vector3(0, 2, 0.5f - Half), new Vector3(2 * Lane, 16, 1));
        if (east) Box(g, new Vector3(Half - 0.5f, 2, 0), new Vector3(1, 16, 2 * Lane));
        if (west) Box(g, new Vector3(0.5f - Half, 2, 0), new Vector3(1, 16, 2 * Lane));
        return g;
    }

    /// <summary>A frame above two sliding panels, so that the camera's rays find the door.</summary>
    GameObject Door()
    {
        var g = Prefab("Door");
        Box(g, new Vector3(0, 8, 0), new Vector3(1, 4, 2 * Lane));
        var door = g.AddComponent<Door>();
        g.AddComponent<AudioSource>().clip = Clip("door", 0.8f);
        door.doorLeft = Panel(g, "Left", Lane / 2);
        door.doorRight = Panel(g, "Right", -Lane / 2);
        return g;
    }

    GameObject Panel(GameObject door, string name, float z)
    {
        var g = Child(door, name, new Vector3(0, 0, z));
        g.AddComponent<MeshRenderer>().sharedMaterial = plain;
        Box(g, Vector3.zero, new Vector3(1, 12, Lane));
        return g;
    }

    /// <summary>On layer 2, so that the occlusion rays never light it and open its keypad with it.</summary>
    GameObject Generator()
    {
        var g = Prefab("Generator", "EnterPass");
        g.layer = 2;
        var gen = g.AddComponent<ActivateGen>();
        gen.genMat = plain;
        gen.rend = g.GetComponent<MeshRenderer>();
        var hum = g.AddComponent<AudioSource>();
        hum.clip = Clip("generator hum", 2f);
        hum.enabled = false;
        Box(g, Vector3.zero, new Vector3(3, 3, 3));
        Box(g, new Vector3(0, 4.7f, 0), new Vector3(20, 12, 20), trigger: true);
        var keypad = Child(g, "Keypad", Vector3.zero);
        keypad.AddComponent<InputField>();
        keypad.SetActive(false);
        Child(g, "Prompt E", Vector3.zero).SetActive(false);
        return g;
    }

    GameObject Sentry()
    {
        var g = Prefab("Sentry", "Enemy");
        g.AddComponent<NavMeshAgent>().speed = 10f;
        var ai = g.AddComponent<AIController>();
        ai.distance = new[] { Cell };
        ai.walkError = 1f;
        g.AddComponent<AudioSource>().clip = Clip("chase", 3f);
        Box(g, Vector3.zero, new Vector3(2, 4, 2));
        return g;
    }

    GameObject Station()
    {
        var g = Prefab("Numbers station");
        var station = g.AddComponent<NumbersStation>();
        station.clips = Enumerable.Range(0, 10).Select(d => Clip(d.ToString(), 0.5f)).ToArray();
        station.sting = new[] { Clip("sting", 1f), Clip("sting 2", 1f) };
        g.AddComponent<AudioSource>();
        return g;
    }

    public IEnumerable<ActivateGen> Generators => GameObject.FindGameObjectsWithTag("EnterPass").Select(g => g.GetComponent<ActivateGen>());

    public IEnumerable<GameObject> Pieces => Enumerable.Range(0, maze.transform.childCount).Select(i => maze.transform.GetChild(i).gameObject);

    public IEnumerable<Door> Doors => Pieces.Select(p => p.GetComponent<Door>()).Where(d => d != null);

    /// <summary>What the screen shows, as text.</summary>
    public IEnumerable<string> Look()
    {
        if (wheel != null)
        {
            var mat = wheel.GetComponent<Renderer>().material;
            yield return $"wheel spin {wheel.GetComponent<Rigidbody>().angularVelocity.x:F2} rad/s, _MotionAmount {mat.GetFloat(Shader.PropertyToID("_MotionAmount")):F3}";
            yield break;
        }
        yield return $"counter {maze.indicator.text}, fade {player.GetComponent<Player>().canvas.alpha:F2}, cursor {(Host.CursorLocked ? "locked" : "free")}";
        yield return $"player at {player.transform.position}, level size {maze.Size}";
        foreach (var gen in Generators)
            yield return $"generator at {gen.transform.position}: {(gen.activated ? "running" : "off")}, keypad {Shown(gen.keyUI)}, prompt {Shown(gen.eUI)}";
        foreach (var door in Doors)
            yield return $"door at {door.transform.position}: {(door.locked ? "locked" : "unlocked")}, panels at {door.doorLeft.transform.position} {door.doorRight.transform.position}";
        foreach (var sentry in GameObject.FindGameObjectsWithTag("Enemy"))
            yield return $"sentry at {sentry.transform.position}";
        yield return $"pieces shown: {Pieces.Count(p => p.GetComponent<Renderer>().enabled)} of {Pieces.Count()}";
    }

    static string Shown(GameObject g) => g.activeSelf ? "shown" : "hidden";
}
