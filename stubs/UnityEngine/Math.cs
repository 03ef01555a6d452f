// A plain stand-in for the Unity engine: the math types that the game's scripts use.
namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => (float)System.Math.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : new Vector3();

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        /// <summary>
        /// Prints at most two decimals and drops trailing zeros, as in (1.5, 0, 0); Unity's Vector3
        /// prints a fixed count of decimals instead.
        /// </summary>
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    /// <summary>A set of layers, one bit a layer.</summary>
    public struct LayerMask
    {
        public int value;
    }
}
