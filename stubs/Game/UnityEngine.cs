// A plain stand-in for the few parts of the Unity engine that the Fling mod calls; the engine
// itself cannot be had here. Time and the ground are set by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);
        public static Vector3 operator /(Vector3 v, float d) => new Vector3(v.x / d, v.y / d, v.z / d);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Time
    {
        /// <summary>Seconds since the start; the host advances it.</summary>
        public static float time { get; set; }
    }

    public struct RaycastHit
    {
    }

    public static class Physics
    {
        /// <summary>The height of the one flat ground the host places, or null for none.</summary>
        public static float? groundHeight { get; set; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (groundHeight is not float ground) return false;
            var distance = (ground - origin.y) / (direction.y / direction.magnitude);
            return distance >= 0 && distance <= maxDistance;
        }
    }

    public class Object
    {
        /// <summary>True when the object is there.</summary>
        public static implicit operator bool(Object obj) => obj is not null;
    }

    public class Component : Object
    {
        private Transform _transform;

        public Transform transform => _transform ??= new Transform();
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components;

        public GameObject(params Component[] components) => _components = new List<Component>(components);

        public T GetComponent<T>() where T : Component => _components.Find(c => c is T) as T;
    }
}
