/*
 * Stand-in for the game's engine (UnityEngine): the vector, rectangle and math members the mod calls.
 */
using System;

namespace UnityEngine
{
    public record struct Vector3(float x, float y, float z)
    {
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public record struct Rect(float x, float y, float width, float height);

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static float Max(float a, float b) => Math.Max(a, b);
    }
}
