// Stand-in for Unity (UnityEngine, UnityEngine.UI, UnityEngine.AI): renderers, materials, shaders,
// the camera's rays, audio, UI fields and the nav mesh, written from what the scripts call. Unity
// can't be had here: nothing is drawn, a played sound is one printed line (the stand-in's speaker),
// and a nav mesh agent walks straight to its destination on a flat nav mesh, with no path-finding.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool own;

        /// <summary>The first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!own && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
                own = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; own = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        internal Shader(string name) { this.name = name; }

        /// <summary>A shader that the host has loaded, or null.</summary>
        public static Shader Find(string name) => Engine.shaders.TryGetValue(name, out var s) ? s : null;

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public Material(Shader shader) { this.shader = shader; name = shader?.name; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            color = source.color;
            keywords = new HashSet<string>(source.keywords);
            floats = new Dictionary<int, float>(source.floats);
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float v) ? v : 0f;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;

        /// <summary>A ray from the camera through a point of the view, (0,0) bottom left to (1,1) top right.</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            float h = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var local = new Vector3((2 * pos.x - 1) * h * aspect, (2 * pos.y - 1) * h, 1);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool playOnAwake = true;
        bool playing;
        double endsAt;

        public bool isPlaying => playing && Engine.time < endsAt;

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            endsAt = Engine.time + clip.length;
            Engine.Print($"[speaker] {gameObject.name}: {clip.name} at volume {volume:F2}");
        }

        public void Stop() => playing = false;

        internal override void Enabled()
        {
            if (playOnAwake) Play();
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.AI
{
    public class NavMeshSurface : Behaviour
    {
        /// <summary>The stand-in's nav mesh: the flat plane at this object's height.</summary>
        public void BuildNavMesh() => Engine.navMeshHeight = transform.position.y;
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        Vector3 target;

        public Vector3 destination { get => target; set => SetDestination(value); }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = target = OnMesh(newPosition);
            return true;
        }

        public bool SetDestination(Vector3 target)
        {
            this.target = OnMesh(target);
            return true;
        }

        static Vector3 OnMesh(Vector3 p) => new Vector3(p.x, Engine.navMeshHeight ?? p.y, p.z);

        internal void Move(float dt)
        {
            if (Engine.navMeshHeight == null) return;
            Vector3 to = target - transform.position;
            transform.position = to.magnitude <= speed * dt ? target : transform.position + to.normalized * speed * dt;
        }
    }
}
