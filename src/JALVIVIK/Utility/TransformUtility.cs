using UnityEngine;

namespace JALVIVIK.Utility
{
    public static class TransformUtility
    {
        // Path of a transform from below the ancestor named rootName, e.g. "Needle/Pointer" for
        // Gauge/Needle/Pointer, so the same object can be found in a copy of that ancestor.
        public static string GetGameObjectPath(Transform transform, string rootName)
        {
            // If transform itself is named rootName, its name still starts the path.
            string path = transform.name;
            // The rootName ancestor is left out; with no such ancestor the path runs up to the
            // scene root.
            while (transform.parent != null && transform.parent.name != rootName)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }
    }
}
