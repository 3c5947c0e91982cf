// Stand-in for Unity (UnityEngine): objects, components, transforms, coroutines, time, input and
// the log, written from what the scripts call. Unity itself can't be had here; the frame loop that
// drives these lives in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        internal bool destroyed;

        internal virtual bool Gone => destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Gone, bNull = b is null || b.Gone;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.Gone;
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)(Object)Engine.Copy((GameObject)(Object)original, parent);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static T FindObjectOfType<T>() where T : Object
            => Engine.Live().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, template, doomed;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
            Engine.changes++;
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            Engine.changes++;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(g => g.tag == tag).ToArray();

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            foreach (var c in components.OfType<T>()) return c;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            Engine.changes++;
            if (!template && activeInHierarchy && c is MonoBehaviour b) Engine.Send(b, "Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        internal override bool Gone => destroyed || gameObject.destroyed;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get => on;
            set { bool was = on; on = value; if (value && !was) Enabled(); }
        }

        internal virtual void Enabled() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(string methodName)
            => StartCoroutine((IEnumerator)Engine.Method(GetType(), methodName).Invoke(this, null));

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform up;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get => up; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            up?.children.Remove(this);
            up = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (p != null && p.gameObject.template) Engine.MakeTemplate(gameObject);
            Engine.changes++;
        }

        public Vector3 position
        {
            get => up == null ? localPosition : up.position + up.rotation * localPosition;
            set => localPosition = up == null ? value : Quaternion.Inverse(up.rotation) * (value - up.position);
        }

        public Quaternion rotation
        {
            get => up == null ? localRotation : up.rotation * localRotation;
            set => localRotation = up == null ? value : Quaternion.Inverse(up.rotation) * value;
        }

        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int frame;
        internal double until;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public sealed class WaitForEndOfFrame { }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time => (float)Engine.time;
    }

    public enum KeyCode { A, D, S, W, UpArrow, DownArrow }

    public static class Input
    {
        public static bool GetKeyDown(string name) => Engine.keysDown.Contains(name);
        public static bool GetKey(KeyCode key) => Engine.keysHeld.Contains(Engine.KeyName(key));
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message?.ToString());
        public static void LogError(object message) => Engine.Print("Error: " + message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) => Engine.Print($"DrawLine {start} -> {end} {color}");
    }
}
