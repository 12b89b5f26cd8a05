using UnityEngine;

namespace JALVIVIK.ObjectPlanter
{
    public static class Math
    {
        // True when the triangle a, b, c (clockwise as Unity's front faces) faces upwards.
        public static bool CheckTriangleFacing(Vector3 a, Vector3 b, Vector3 c)
        {
            // For a=(0,0,0), b=(0,0,1), c=(1,0,0) the cross product's y is 1, so the triangle
            // faces up.
            return Vector3.Cross(b - a, c - a).y > 0f;
        }
    }
}
