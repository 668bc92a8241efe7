// Stand-in for the Unity engine's API (UnityEngine.dll), which no registry serves: only the members that
// the mod, the other stand-ins and the start call, with plain working behaviour. Nothing here rotates or
// lays itself out: a transform's world position and scale simply follow its parent's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here; Unity gives a new GameObject a plain
            // Transform.
            transform = (Transform)AddComponent(typeof(RectTransform));
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            // as in the engine, Awake runs when the component is added
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        // nothing is ever inactive here, so includeInactive changes nothing
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
            => components.OfType<T>().Concat(transform.Cast<Transform>()
                .SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public T GetComponentInParent<T>() where T : Component
            => GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
            => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 forward => new Vector3(0f, 0f, 1f);

        // keeps the local position: set the world position after the parent
        public Transform parent
        {
            get => parentTransform;
            // Unlike Unity, whose parent setter changes the local position so that the world
            // position stays, this stub leaves localPosition as it was.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null) { localPosition = value; return; }
                var s = parent.lossyScale;
                var d = value - parent.position;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        /// <summary>
        /// Only a direct child's exact name matches here; Unity's Find also accepts a path such as
        /// a/b.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        public bool IsChildOf(Transform other) => this == other || (parent != null && parent.IsChildOf(other));

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class RectTransform : Transform
    {
        // the rectangle's size, centred on its position
        public Vector2 sizeDelta { get; set; }

        // bottom left, top left, top right, bottom right, as in the engine
        public void GetWorldCorners(Vector3[] corners)
        {
            // Centring the rectangle on its position matches Unity with a pivot of (0.5, 0.5);
            // Unity's other pivots and its anchors are not modelled.
            var p = position;
            var s = lossyScale;
            float w = sizeDelta.x * s.x / 2f, h = sizeDelta.y * s.y / 2f;
            corners[0] = new Vector3(p.x - w, p.y - h, p.z);
            corners[1] = new Vector3(p.x - w, p.y + h, p.z);
            corners[2] = new Vector3(p.x + w, p.y + h, p.z);
            corners[3] = new Vector3(p.x + w, p.y - h, p.z);
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class CanvasRenderer : Component
    {
        private float alpha = 1f;
        public void SetAlpha(float value) => alpha = value;
        public float GetAlpha() => alpha;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public Canvas rootCanvas => transform.parent?.gameObject.GetComponentInParent<Canvas>()?.rootCanvas ?? this;
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
    }

    // looks along +z with one world unit a pixel, so a point's screen position is its x and y
    public class Camera : Behaviour
    {
        public Ray ScreenPointToRay(Vector2 pos) => new Ray(new Vector3(pos.x, pos.y, transform.position.z), transform.forward);
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera argument is ignored; Unity projects the point through the camera when one is
        /// given.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }

    // the start sets both for each frame
    public static class Time
    {
        /// <summary>
        /// Settable here so that the start can drive the frames; in Unity both are read-only and
        /// set by the engine.
        /// </summary>
        public static float time { get; set; }
        public static float deltaTime { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only; here the start's screen command sets
        /// them.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), 1E-37f);
        public static float MoveTowards(float current, float target, float maxDelta)
            => Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object other) => other is Vector2 v && v == this;
        public override int GetHashCode() => (x, y).GetHashCode();
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public Vector2 size => new Vector2(width, height);
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        private readonly Vector3 normal;
        private readonly float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal;
            distance = -Vector3.Dot(inNormal, inPoint);
        }

        // false when the ray runs parallel to the plane or points away from it
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            enter = along == 0f ? 0f : (-Vector3.Dot(ray.origin, normal) - distance) / along;
            return along != 0f && enter > 0f;
        }
    }
}
