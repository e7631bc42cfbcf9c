// Stand-in for the Unity engine (a host, not rebuilt): plain objects and vector maths.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;

        public static Vector3 zero => default;

        public float sqrMagnitude => x * x + y * y + z * z;

        /// <summary>
        /// For a zero vector this divides by zero and gives NaN components, whereas Unity returns
        /// Vector3.zero when the magnitude is below a small epsilon.
        /// </summary>
        public Vector3 normalized => this * (1f / MathF.Sqrt(sqrMagnitude));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Color
    {
        public static Color red, white;
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float time => (float)Clock.Elapsed.TotalSeconds;
    }

    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;

        public int GetInstanceID() => _id;
    }

    public class GameObject : Object
    {
        public readonly Transform transform = new();
        private readonly List<Component> _components = new();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform
    {
        public Vector3 position, forward;
    }

    public class Rigidbody : Component
    {
        public Vector3 position, velocity, angularVelocity;
    }
}
