/*
 * Builds a flat ribbon mesh that follows this object's children as waypoints and attaches it when
 * the object starts. Generate first turns each pair of children to face each other. It then joins
 * each consecutive pair of children with a biarc from BiarcInterpolation, flattened to the
 * horizontal plane, to measure the track length. A second pass over the same biarcs drops a row of
 * two edge points at a fixed step through AddVertices. UVs, triangles, terrain-snapped heights and
 * terrain normals are then filled in before the mesh and a material are assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using JALVIVIK.ObjectPlanter;
using JALVIVIK.ProRoadObsolete;

namespace JALVIVIK.DirtyRace
{
    public class WaypointVisualizer : MonoBehaviour
    {
        /// <summary>
        /// Full ribbon width; each edge point sits half of it from the centre line. It also sets
        /// the segment count: track length divided by it, rounded.
        /// </summary>
        public float width = 1.0f;
        public bool destroyWaypoints = false;
        /// <summary>
        /// Adds a biarc from the last child back to the first; when false there is one biarc fewer
        /// than children.
        /// </summary>
        public bool closed = true;

        /// <summary>
        /// Tolerances for length comparisons, so a vertex falling exactly on a boundary is not lost
        /// to rounding.
        /// </summary>
        const float epsilon = 0.00001f;
        const double epsilon_d = 0.00001;

        void Start()
        {
            Generate();
        }

        void Generate()
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> triangles = new List<int>();

            // Children are taken two at a time (0 and 1, 2 and 3, ...); an odd last child fails
            // the check below and keeps its rotation.
            for (int i = 0; i < transform.childCount; i += 2)
            {
                if (transform.childCount >= i + 2)
                {
                    Transform way1 = transform.GetChild(i);
                    Transform way2 = transform.GetChild(i + 1);
                    way1.LookAt(way2.position);
                    // LookAt aims forward at the partner; adding 270 degrees of yaw and dropping
                    // pitch and roll makes the local right axis point horizontally from the first
                    // to the second. That axis is the tangent read later as yaw times
                    // Vector3.right, and the partner copies it so both share one heading.
                    way1.rotation = Quaternion.Euler(0, way1.rotation.eulerAngles.y + 270, 0);
                    way2.rotation = way1.rotation;
                }
            }

            //Calculate total distance of track
            double totalLength = 0;
            for (int i = 0; i < transform.childCount - (closed ? 0 : 1); i++)
            {
                // Wraps to child 0 only when i is the last child, which the loop bound allows only
                // in closed mode.
                int j = i < transform.childCount - 1 ? i + 1 : 0;
                Transform current = transform.GetChild(i);
                Vector3 currentPos = new Vector3(current.position.x, 0, current.position.z);
                Vector3 currentDir = Quaternion.Euler(0, current.rotation.eulerAngles.y, 0) * Vector3.right;
                Transform next = transform.GetChild(j);
                Vector3 nextPos = new Vector3(next.position.x, 0, next.position.z);
                Vector3 nextDir = Quaternion.Euler(0, next.rotation.eulerAngles.y, 0) * Vector3.right;
                BiarcInterpolation.Arc arc1; BiarcInterpolation.Arc arc2;
                BiarcInterpolation.ComputeArcs(out arc1, out arc2, currentPos, currentDir, nextPos, nextDir);
                totalLength += (double)arc1.m_arcLen + arc2.m_arcLen;
            }

            // Example: totalLength 100 and width 3 give 33 segments and a maxVertDist of about
            // 3.03. adjustedVertDist is then 3.03 / 3 = 1.01, so rows fall about one unit apart,
            // three per segment.
            int numSegments = Mathf.RoundToInt((float)totalLength / width);
            double maxVertDist = totalLength / numSegments;
            double adjustedVertDist = (maxVertDist / Mathf.Round((float)maxVertDist));
            double minDist = 0;
            double maxDist = totalLength;
            double currLen = 0;
            // Distance still to go before the next row; it carries across biarcs so spacing stays
            // even at waypoint joins.
            double lenToNextVert = adjustedVertDist;
            for (int i = 0; i < transform.childCount - (closed ? 0 : 1); i++)
            {
                int j = i < transform.childCount - 1 ? i + 1 : 0;
                Transform current = transform.GetChild(i);
                Vector3 currentPos = new Vector3(current.position.x, 0, current.position.z);
                Vector3 currentDir = Quaternion.Euler(0, current.rotation.eulerAngles.y, 0) * Vector3.right;
                Transform next = transform.GetChild(j);
                Vector3 nextPos = new Vector3(next.position.x, 0, next.position.z);
                Vector3 nextDir = Quaternion.Euler(0, next.rotation.eulerAngles.y, 0) * Vector3.right;
                BiarcInterpolation.Arc arc1; BiarcInterpolation.Arc arc2;
                BiarcInterpolation.ComputeArcs(out arc1, out arc2, currentPos, currentDir, nextPos, nextDir);
                double arcLen = (double)arc1.m_arcLen + arc2.m_arcLen;
                double arcLenRemaining = arcLen;
                // The half-width sign is flipped below when the arc centre lies on the other side
                // of the tangent line (a 2D cross product in x and z). This keeps AddVertices
                // emitting the two edges in the same side order on left and right bends; straight
                // pieces (radius 0) keep the positive sign.
                float tmpDist = width / 2.0f;
                // right
                Vector3 lineStart = currentPos;
                Vector3 lineEnd = lineStart + current.right;
                if ((lineEnd.x - lineStart.x) * (arc1.m_center.z - lineStart.z) - (lineEnd.z - lineStart.z) * (arc1.m_center.x - lineStart.x) < 0f && arc1.m_radius != 0f)
                    tmpDist = -tmpDist;
                float tmpDist2 = width / 2.0f;
                lineStart = nextPos;
                lineEnd = lineStart - next.right;
                if ((lineEnd.x - lineStart.x) * (arc2.m_center.z - lineStart.z) - (lineEnd.z - lineStart.z) * (arc2.m_center.x - lineStart.x) > 0f && arc2.m_radius != 0f)
                    tmpDist2 = -tmpDist2;
                Vector3 toNext = nextPos - currentPos;
                while (arcLenRemaining + epsilon >= lenToNextVert)
                {
                    // Adds the starting row once, at parameter 0 of the very first biarc, before
                    // any step is taken.
                    if (vertices.Count == 0 && currLen >= minDist - epsilon_d) //add first vert
                    {
                        Vector3 p = BiarcInterpolation.Interpolate(arc1, arc2, (float)((arcLen - arcLenRemaining) / arcLen));
                        if (arcLenRemaining > arc2.m_arcLen)
                            AddVertices(ref vertices, ref arc1, p, tmpDist, toNext);
                        else
                            AddVertices(ref vertices, ref arc2, p, tmpDist2, toNext);
                    }
                    currLen += lenToNextVert;
                    arcLenRemaining -= lenToNextVert;
                    if (currLen >= minDist - epsilon_d && currLen <= maxDist + epsilon_d)
                    {
                        Vector3 p = BiarcInterpolation.Interpolate(arc1, arc2, (float)((arcLen - arcLenRemaining) / arcLen));
                        // While more than the second arc's length remains, the point is still on
                        // the first arc, so that arc's centre and offset sign are used.
                        if (arcLenRemaining > arc2.m_arcLen)
                            AddVertices(ref vertices, ref arc1, p, tmpDist, toNext);
                        else
                            AddVertices(ref vertices, ref arc2, p, tmpDist2, toNext);
                    }
                    lenToNextVert = adjustedVertDist;
                }

                // Leftover length of this biarc is subtracted so the next row lands at the right
                // distance into the next biarc. For example, a step of 1.0 over a biarc 2.5 long
                // places rows at 1 and 2 and leaves 0.5 to go.
                lenToNextVert -= arcLenRemaining;
                currLen += arcLenRemaining;
            }

            if (vertices.Count == 0)
                return;

            // Each row gets u 1 on its first vertex and 0 on its second; v grows by
            // adjustedVertDist / maxVertDist per row, so it advances by 1 per width-sized segment.
            double tmpUVstep = adjustedVertDist / maxVertDist;
            double tmpUV = 0;
            for (int i = 0; i < vertices.Count; i += 2)
            {
                uvs.Add(new Vector2(1.0f, (float)tmpUV));
                uvs.Add(new Vector2(0.0f, (float)tmpUV));
                tmpUV = tmpUV + tmpUVstep;
            }

            // Rows i and i+2 form a quad split into two triangles; CheckTriangleFacing picks which
            // of two windings each triangle gets.
            for (int i = 0; i < vertices.Count - 2; i += 2)
            {
                if (ObjectPlanter.Math.CheckTriangleFacing(vertices[i], vertices[i + 1], vertices[i + 2]))
                { triangles.Add(i); triangles.Add(i + 1); triangles.Add(i + 2); }
                else
                { triangles.Add(i); triangles.Add(i + 2); triangles.Add(i + 1); }

                if (ObjectPlanter.Math.CheckTriangleFacing(vertices[i + 2], vertices[i + 1], vertices[i + 3]))
                { triangles.Add(i + 2); triangles.Add(i + 1); triangles.Add(i + 3); }
                else
                { triangles.Add(i + 1); triangles.Add(i + 2); triangles.Add(i + 3); }
            }

            //Compute normals
            Vector3[] normals = new Vector3[vertices.Count];
            for (int i = 0; i < normals.Length; i++)
            {
                Vector3 pos = vertices[i];
                // pos is read before the overwrite, so the normal is sampled at the unsnapped x
                // and z. Each vertex is dropped onto the ground, converted to local space and
                // lifted 0.1 units.
                vertices[i] = transform.InverseTransformPoint(TerrainTools.GetGroundPosition(pos)) + Vector3.up * .1f;
                normals[i] = ObjectPlanter.TerrainTools.GetNormal(pos.x, pos.z, null);
            }

            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.normals = normals;
            mesh.uv = uvs.ToArray();

            mesh.RecalculateBounds();

            // An existing MeshRenderer and MeshFilter are reused; missing ones are added.
            MeshRenderer mRenderer = gameObject.GetComponent<MeshRenderer>();
            if (mRenderer == null) mRenderer = gameObject.AddComponent<MeshRenderer>();
            MeshFilter mFilter = gameObject.GetComponent<MeshFilter>();
            if (mFilter == null) mFilter = gameObject.AddComponent<MeshFilter>();

            mFilter.sharedMesh = mesh;
            Material mtl = Resources.Load("Materials/WaypointVisualizer", typeof(Material)) as Material;
            mRenderer.sharedMaterial = mtl;
            mRenderer.shadowCastingMode = ShadowCastingMode.Off;

            if (destroyWaypoints)
            {
                int oldWaypointCount = transform.childCount;
                for (int i = oldWaypointCount - 1; i >= 0; i--)
                    Object.Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Appends one row of two edge points around centre point r. On a straight piece the offset
        /// is dir turned 90 degrees about up; on an arc the point is pushed out and in along the
        /// radius, so the edges follow the curve. A negative dist swaps which point comes first.
        /// </summary>
        void AddVertices(ref List<Vector3> vertices, ref BiarcInterpolation.Arc arc, Vector3 r, float dist, Vector3 dir)
        {
            //Straigh line
            if (arc.m_radius == 0.0f)
            {
                Vector3 v1 = Quaternion.AngleAxis(90f, Vector3.up) * dir.normalized * dist;
                vertices.Add(r + v1);
                vertices.Add(r - v1);
            }
            else
            {
                Vector3 toCenter = r - arc.m_center;
                vertices.Add(arc.m_center + toCenter.normalized * (toCenter.magnitude + dist));
                vertices.Add(arc.m_center + toCenter.normalized * (toCenter.magnitude - dist));
            }
        }
    }
}
