// Stand-in for the Unity engine (the host): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public class GameObject
    {
        private readonly List<Component> components = new List<Component>();
        public string name;
        public Transform transform { get; } = new Transform();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            component.Send("Awake");
            if (component is Behaviour behaviour && behaviour.enabled)
            {
                component.Send("OnEnable");
            }
            return component;
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in components)
            {
                component.Send(methodName);
            }
        }
    }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        internal void Send(string methodName)
        {
            // A missing method is skipped silently here, whereas Unity's SendMessage by default
            // logs an error when nothing receives the message.
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    Send(value ? "OnEnable" : "OnDisable");
                }
            }
        }
        public bool isActiveAndEnabled => _enabled;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform
    {
        private Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation;

        public Vector3 position
        {
            // Only the parent's position is added, unlike Unity, where the parent's rotation and
            // scale also shape the world position.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parent = newParent;
            position = world;
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public record struct Keyframe(float time, float value);

    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // Linear between keys, holding the end values outside them.
        public float Evaluate(float time)
        {
            int i = 1;
            while (i < keys.Length - 1 && time > keys[i].time)
            {
                i++;
            }
            Keyframe a = keys[i - 1], b = keys[i];
            return a.value + (b.value - a.value) * Math.Clamp((time - a.time) / (b.time - a.time), 0, 1);
        }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed, writable 0.02 per frame, unlike Unity's read-only Time.deltaTime, which is
        /// measured each frame.
        /// </summary>
        public static float deltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    // There is no renderer: a gizmo is a line on the console.
    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) => Console.WriteLine($"Gizmos.DrawLine {from} -> {to}");
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => default;
        public float magnitude => MathF.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static float Angle(Vector3 from, Vector3 to)
        {
            return MathF.Acos(Math.Clamp(Dot(from.normalized, to.normalized), -1f, 1f)) * 180f / MathF.PI;
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }
}
