/*
 * Holds separate, initially empty lists of vertices, normals, triangle ints and UVs for one piece
 * of mesh data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.ProRoadObsolete
{
    public class SubMesh
    {
        public List<Vector3> vertices = new List<Vector3>();
        public List<Vector3> normals = new List<Vector3>();
        public List<int> triangles = new List<int>();
        public List<Vector2> uvs = new List<Vector2>();
    }
}
