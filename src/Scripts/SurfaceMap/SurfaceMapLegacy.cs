using UnityEngine;

namespace JALVIVIK.SurfaceMapLegacy
{
    /// <summary>
    /// Surface Map of the scene: the QuadTree the wheels read the ground under them from.
    /// </summary>
    public class SurfaceMapLegacy : MonoBehaviour
    {
        // surface type where the map holds no triangle
        public SurfaceType defaultType = SurfaceType.DEFAULT;

        // root node of the QuadTree
        public SurfaceMapNode root;

        // get surface type under position
        public SurfaceType GetSurfaceType(Vector3 position)
        {
            if (this.root == null)
            {
                return this.defaultType;
            }
            return this.root.GetSurfaceType(position, this.defaultType);
        }
    }
}
