using System.Collections.Generic;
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

        // the scene's map: its nodes as SurfaceMapNode.Serialize wrote them, the root first
        public TextAsset data;

        // root node of the QuadTree
        public SurfaceMapNode root;

        void Start()
        {
            if (this.root == null && this.data != null)
            {
                // A root set before Start is kept and data is not read.
                this.Load(this.data.bytes);
            }
        }

        // read the nodes one after another and join each to its subquads by their ids
        public void Load(byte[] bytes)
        {
            Dictionary<int, SurfaceMapNode> nodes = new Dictionary<int, SurfaceMapNode>();
            SurfaceMapNode first = null;
            int offset = 0;
            // Each node advances offset past its own header and triangles. A node whose id was
            // already read replaces the earlier one.
            while (offset < bytes.Length)
            {
                SurfaceMapNode node = new SurfaceMapNode(ref bytes, ref offset);
                nodes[node.id] = node;
                if (first == null) first = node;
            }
            foreach (SurfaceMapNode node in nodes.Values)
            {
                // Id 0 or any id not read leaves the subquad null.
                nodes.TryGetValue(node.NWid, out node.NW);
                nodes.TryGetValue(node.NEid, out node.NE);
                nodes.TryGetValue(node.SWid, out node.SW);
                nodes.TryGetValue(node.SEid, out node.SE);
            }
            // Empty bytes leave root null, so every lookup returns defaultType.
            this.root = first;
        }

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
