using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.SurfaceMapLegacy
{
    /// <summary>
    /// Surface Map node on QuadTree.
    /// </summary>
    public class SurfaceMapNode
	{
        // maximum depth of the tree
        const int maxDepth = 8;

        // maximum triangles, reaching that would force the node to split
        const int maxTriangles = 24;

        // id used for defining connections between nodes
        public int id;
        /// <summary>
        /// This counter is shared by every node. The root constructor resets it to 1, and loading a
        /// node with a higher id moves it past that id.
        /// </summary>
        public static int idCounter;

        // these get assigned during initialisation
        int currentDepth;

        // subquads are assigned during initialisation
        public SurfaceMapNode  NW, NE, SW, SE;

        // serialized id connections between subquads
        public int NWid, NEid, SWid, SEid;

        // bounds property always contains the whole part of the quad
        Bounds bounds;

        // vertex list related to this node
        List<Vector3> vertices = new List<Vector3>();

        // contains surface type for each triangle
        List<SurfaceType> surfaceTypes = new List<SurfaceType>();

        // to avoid garbage we'll use these buffer pointers!
        byte[] data = new byte[4];

        // triangles are always dropped to subnodes once they reach the max triangles on node
        public int triangles
        {
            get
            {
                // Split nodes have null vertices and count as 0 triangles.
                if (this.vertices == null) return 0;
                return this.vertices.Count/3;
            }
        }

        // construct
        public SurfaceMapNode()
        {
            this.currentDepth = 0;
            idCounter = 1;
            // The root takes id 1, so its children are numbered from 2.
            this.id = idCounter++;
        }

        // construct
        public SurfaceMapNode(int depth, Bounds bounds)
        {
            this.currentDepth = depth;
            this.bounds = bounds;
            this.id = idCounter++;
        }

        // init node from buffer
        public SurfaceMapNode(ref byte[] data, ref int offset)
        {
            this.Deserialize(ref data, ref offset);
            if (this.id > idCounter)
            {
                idCounter = this.id + 1;
            }
        }

        // get surface type under nextVector
        public SurfaceType GetSurfaceType(Vector3 position, SurfaceType defaultType)
        {
            // Node bounds lie at y 0 and loaded ones have no height, so only X and Z are compared.
            position.y = 0;

            // A node with triangles is a leaf. The first triangle containing the point wins, and a
            // miss returns the default without trying children.
            if (this.triangles != 0)
            {
                // loop triangles with a step of 3
                for (int i = 0; i < this.vertices.Count; i += 3)
                {
                    if (IsPointInTriangle(position, this.vertices[i], this.vertices[i + 1], this.vertices[i + 2]))
                    {
                        return this.surfaceTypes[i / 3];
                    }
                }
                // no match
                return defaultType;
            }
            else
            {
                // no triangles, check children NW, NE, SW, SE
                if (this.NW != null && this.NW.bounds.Contains(position))
                {
                    return this.NW.GetSurfaceType(position, defaultType);
                }
                else if (this.NE != null && this.NE.bounds.Contains(position))
                {
                    return this.NE.GetSurfaceType(position, defaultType);
                }
                else if (this.SW != null && this.SW.bounds.Contains(position))
                {
                    return this.SW.GetSurfaceType(position, defaultType);
                }
                else if (this.SE != null && this.SE.bounds.Contains(position))
                {
                    return this.SE.GetSurfaceType(position, defaultType);
                }
            }
            // no match
            return defaultType;
        }

        // split bounds under this node to four subnodes and assign*
        // triangles to every node it intersects with
        public void InitNode()
        {
            // get bounds lines
            Vector3 max = this.bounds.max;
            Vector3 min = this.bounds.min;
            Vector3 center = this.bounds.center;

            // Each child is centred halfway to a corner, and its size is the parent's extents. For
            // example, x from 0 to 100 gives children over 0..50 and 50..100.
            Bounds NWbounds = new Bounds(new Vector3(( min.x + center.x ) / 2, 0, ( min.z + center.z ) / 2), this.bounds.extents);
            Bounds NEbounds = new Bounds(new Vector3(( max.x + center.x ) / 2, 0, ( min.z + center.z ) / 2), this.bounds.extents);
            Bounds SWbounds = new Bounds(new Vector3(( min.x + center.x ) / 2, 0, ( max.z + center.z ) / 2), this.bounds.extents);
            Bounds SEbounds = new Bounds(new Vector3(( max.x + center.x ) / 2, 0, ( max.z + center.z ) / 2), this.bounds.extents);


            // Children take the next ids from the shared counter, in this order.
            this.NW = new SurfaceMapNode( this.currentDepth + 1, NWbounds );
            this.NE = new SurfaceMapNode( this.currentDepth + 1, NEbounds );
            this.SW = new SurfaceMapNode( this.currentDepth + 1, SWbounds );
            this.SE = new SurfaceMapNode( this.currentDepth + 1, SEbounds );

            // let's make the fastest intersection checking possible*
            // for this we'll intersect triangle's lines to node's lines
            for (int i = 0; i < this.vertices.Count; i+=3)
            {
                Vector3 a = this.vertices[i], b = this.vertices[i + 1], c = this.vertices[i + 2];
                if (this.SW.Intersection(a, b, c))
                {
                    this.SW.AddTriangle(a, b, c, this.surfaceTypes[i / 3]);
                }
                if (this.SE.Intersection(a, b, c))
                {
                    this.SE.AddTriangle(a, b, c, this.surfaceTypes[i / 3]);
                }
                if (this.NW.Intersection(a, b, c))
                {
                    this.NW.AddTriangle(a, b, c, this.surfaceTypes[i / 3]);
                }
                if (this.NE.Intersection(a, b, c))
                {
                    this.NE.AddTriangle(a, b, c, this.surfaceTypes[i / 3]);
                }
            }

            int emptyCount = 0;
            // count empty nodes
            if (this.NW.triangles == this.triangles) emptyCount++;
            if (this.NE.triangles == this.triangles) emptyCount++;
            if (this.SW.triangles == this.triangles) emptyCount++;
            if (this.SE.triangles == this.triangles) emptyCount++;

            // couldn't divide subnode in current depth! stop splitting
            if (emptyCount > 1)
            {
                this.NW.DropVertices();
                this.SW.DropVertices();
                this.NE.DropVertices();
                this.SE.DropVertices();
            }

            // drop empty nodes and start splitting if triangles still exist and max depth hasn't been reached *
            if (this.NW.triangles == 0)
            {
                this.NW = null;
            }
            else if (this.currentDepth < SurfaceMapNode.maxDepth && this.NW.triangles > SurfaceMapNode.maxTriangles)
            {
                    this.NW.InitNode();
            }

            if (this.NE.triangles == 0)
            {
                this.NE = null;
            }
            else if (this.currentDepth < SurfaceMapNode.maxDepth && this.NE.triangles > SurfaceMapNode.maxTriangles)
            {
                    this.NE.InitNode();
            }

            if (this.SW.triangles == 0)
            {
                this.SW = null;
            }
            else if (this.currentDepth < SurfaceMapNode.maxDepth && this.SW.triangles > SurfaceMapNode.maxTriangles)
            {
                this.SW.InitNode();
            }

            if (this.SE.triangles == 0)
            {
                this.SE = null;
            }
            else if (this.currentDepth < SurfaceMapNode.maxDepth && this.SE.triangles > SurfaceMapNode.maxTriangles)
            {
                this.SE.InitNode();
            }

            // Triangles stay only on leaves, because GetSurfaceType treats any node with triangles
            // as a leaf.
            if (this.SW != null || this.SE != null || this.NW != null || this.NE != null)
            {
                // drop triangles from node
                this.vertices = null;
                this.surfaceTypes = null;
            }
        }

        // add a triangle vertices to this node, this will update bounds
        public void AddTriangle(Vector3 a, Vector3 b, Vector3 c, SurfaceType type, bool updateBounds = false)
        {
            if (updateBounds)
            {
                // Zero extents mean no triangle has been added yet. Recentring on a instead of
                // encapsulating keeps the origin out of the bounds.
                if (this.bounds.extents == Vector3.zero)
                {
                    this.bounds.center = a;
                }
                else
                {
                    this.bounds.Encapsulate(a);
                }

                this.bounds.Encapsulate(b);
                this.bounds.Encapsulate(c);
            }
            this.vertices.Add(a);
            this.vertices.Add(b);
            this.vertices.Add(c);

            this.surfaceTypes.Add(type);
        }

        // drop vertices on this node
        public void DropVertices()
        { 
            this.vertices.Clear();
        }

        // create serialized data suitable to save structure and all subnodes recursively
        public byte[] Serialize()
        {
            // The bytes hold this node alone. Subquads appear only as ids, and Load joins them
            // back together.
            List<byte> buffer = new List<byte>();

            // Deserialize recovers the triangle count as (dataLen - 40) / 25, so both sides must
            // use the same 40.
            int headerLen = 10*4; // header length as counted by the format
            int dataLen = headerLen + this.triangles * ( 4*6 + 1 ); // 6 floats (XZ positions of three verts) and a type byte for every triangle

            this.AddInt(ref buffer, dataLen);
            this.AddInt(ref buffer, this.id);
            this.AddInt(ref buffer, this.currentDepth);

            // Only X and Z are stored, so loaded bounds have a y centre of 0 and no height.
            this.AddFloat(ref buffer, this.bounds.center.x);
            this.AddFloat(ref buffer, this.bounds.center.z);
            this.AddFloat(ref buffer, this.bounds.extents.x);
            this.AddFloat(ref buffer, this.bounds.extents.z);

            // 0 stands for no subquad; ids handed out start at 1.
            this.AddInt(ref buffer, this.NW != null ? this.NW.id : 0);
            this.AddInt(ref buffer, this.NE != null ? this.NE.id : 0);
            this.AddInt(ref buffer, this.SW != null ? this.SW.id : 0);
            this.AddInt(ref buffer, this.SE != null ? this.SE.id : 0);

            // A split node writes no triangles, which matches triangles = 0 in dataLen.
            if (this.vertices != null)
            {
                for (int i = 0; i < this.vertices.Count; i += 3)
                {
                    this.AddFloat(ref buffer, this.vertices[i].x);
                    this.AddFloat(ref buffer, this.vertices[i].z);
                    this.AddFloat(ref buffer, this.vertices[i + 1].x);
                    this.AddFloat(ref buffer, this.vertices[i + 1].z);
                    this.AddFloat(ref buffer, this.vertices[i + 2].x);
                    this.AddFloat(ref buffer, this.vertices[i + 2].z);
                    // The type is written as one byte, so only values 0 to 255 are kept.
                    buffer.Add((byte)this.surfaceTypes[i / 3]);
                }
            }

            return buffer.ToArray();
        }

        // Initialize surface map structure from given data!
        public void Deserialize(ref byte[] buffer, ref int offset)
        {
            int headerLen = 10 * 4; // Header bytes
            int dataLen = this.GetInt(ref buffer, ref offset);
            this.id = this.GetInt(ref buffer, ref offset);
            this.currentDepth = this.GetInt(ref buffer, ref offset);
            // For a dataLen of 115: (115 - 40) / 25 = 3 triangles.
            int tLen = (dataLen - headerLen) / ( 4 * 6 + 1 );

            // get bounds
            float x = this.GetFloat(ref buffer, ref offset);
            float z = this.GetFloat(ref buffer, ref offset);
            this.bounds.center = new Vector3(x, 0, z);
            x = this.GetFloat(ref buffer, ref offset);
            z = this.GetFloat(ref buffer, ref offset);
            this.bounds.extents = new Vector3(x, 0, z);

            this.NWid = this.GetInt(ref buffer, ref offset);
            this.NEid = this.GetInt(ref buffer, ref offset);
            this.SWid = this.GetInt(ref buffer, ref offset);
            this.SEid = this.GetInt(ref buffer, ref offset);

            for (int i = 0; i < tLen; i++)
            {
                x = this.GetFloat(ref buffer, ref offset);
                z = this.GetFloat(ref buffer, ref offset);
                // Vertices come back flat at y 0.
                this.vertices.Add(new Vector3(x, 0, z));

                x = this.GetFloat(ref buffer, ref offset);
                z = this.GetFloat(ref buffer, ref offset);
                this.vertices.Add(new Vector3(x, 0, z));

                x = this.GetFloat(ref buffer, ref offset);
                z = this.GetFloat(ref buffer, ref offset);
                this.vertices.Add(new Vector3(x, 0, z));
                this.surfaceTypes.Add((SurfaceType)buffer[offset]);
                offset++;
            }
        }


        // helper functions for serializing
        private void AddInt(ref List<byte> buffer, int n)
        {
            byte[] intBytes = BitConverter.GetBytes(n);
            // Bytes are always written little-endian whatever the machine order, and
            // GetInt/GetFloat reverse them the same way.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(intBytes);
            }
            buffer.AddRange(intBytes);
        }

        // helper functions for serializing
        private void AddFloat(ref List<byte> buffer, float n)
        {
            byte[] intBytes = BitConverter.GetBytes(n);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(intBytes);
            }
            buffer.AddRange(intBytes);
        }

        // helper functions for serializing
        private int GetInt(ref byte[] buffer, ref int offset)
        {
            // Reuses the node's 4-byte buffer, and offset moves by 4 per value.
            Array.Copy(buffer, offset, this.data, 0, 4);
            offset += 4;
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(this.data);
            }
            return BitConverter.ToInt32(this.data, 0);
        }

        // helper functions for serializing
        private float GetFloat(ref byte[] buffer, ref int offset)
        {
            Array.Copy(buffer, offset, this.data, 0, 4);
            offset += 4;
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(this.data);
            }
            return BitConverter.ToSingle(this.data, 0);
        }

        // tester function to visualise nodes * (non so costly at right triangle count)
        public void Visualise()
        {
            // Split nodes have null vertices and draw nothing. Only leaves show their box and
            // triangles.
            if (this.vertices != null)
            {
                // draw bounding box
                Color c = Color.cyan;
                Vector3 max = this.bounds.max;
                Vector3 min = this.bounds.min;
                // sw - nw
                Debug.DrawLine(new Vector3(max.x, 0, max.z), new Vector3(max.x, 0, min.z), c, 8.0f);
                // nw - ne
                Debug.DrawLine(new Vector3(max.x, 0, min.z), new Vector3(min.x, 0, min.z), c, 8.0f);
                // ne - se
                Debug.DrawLine(new Vector3(min.x, 0, min.z), new Vector3(min.x, 0, max.z), c, 8.0f);
                // se - sw
                Debug.DrawLine(new Vector3(min.x, 0, max.z), new Vector3(max.x, 0, max.z), c, 8.0f);


                // draw triangles
                for (int i = 0; i < this.vertices.Count; i += 3)
                {
                    // default type
                    c = Color.magenta;
                    SurfaceType type = this.surfaceTypes[i / 3];
                    if (type == SurfaceType.DEFAULT)
                    {
                        c = Color.red;
                    }
                    else if (type == SurfaceType.RACETARMAC)
                    {
                        c = Color.blue;
                    }
                    else if (type == SurfaceType.GRAVEL)
                    {
                        c = Color.yellow;
                    }
                    else if (type == SurfaceType.DIRT)
                    {
                        c = Color.green;
                    }

                    Debug.DrawLine(this.vertices[i], this.vertices[i + 1], c, 6.0f);
                    Debug.DrawLine(this.vertices[i + 1], this.vertices[i + 2], c, 6.0f);
                    Debug.DrawLine(this.vertices[i + 2], this.vertices[i], c, 6.0f);
                }

            }
        }

        public override string ToString()
        {
            // Depth prints from {1} and triangles from {0}, matching the argument order.
            return string.Format("depth: {1}, triangles: {0}", this.triangles, this.currentDepth);
        }

        // Check if quad AND triangle line segments intersect
        bool Intersection(Vector3 a, Vector3 b, Vector3 c)
        {

            Vector3 max = this.bounds.max;
            Vector3 min = this.bounds.min;

            // The quad is tested as two triangles split along its min-max diagonal, on the XZ
            // plane at y 0.
            if (TriangleTriangleIntersection(a, b, c, min, new Vector3(max.x, 0, min.z), max) || TriangleTriangleIntersection(a, b, c, min, max, new Vector3(min.x, 0, max.z)))
            {
                return true;
            }

            return false;
        }


        // check if vector point is inside triangle
        // check against all three combinations of triangle lines
        bool IsPointInTriangle(Vector3 point, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            bool b1, b2, b3;

            // The point is inside when it is on the same side of all three edges, so either
            // winding works.
            b1 = this.Sign(point, p0, p1) < 0.0f;
            b2 = this.Sign(point, p1, p2) < 0.0f;
            b3 = this.Sign(point, p2, p0) < 0.0f;

            return ( ( b1 == b2 ) && ( b2 == b3 ) );
        }

        // math related function not derived by me
        float Sign(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // This is a 2D cross product on XZ, twice the signed area of the three points. Its
            // sign tells which side of the line through p2 and p3 p1 is on.
            return ( p1.x - p3.x ) * ( p2.z - p3.z ) - ( p2.x - p3.x ) * ( p1.z - p3.z );
        }

        // Check if two triangles are intersecting 
        // Corner might not be inside triangle but
        // some lines could touch each other so checking
        // for those is needed too.
        bool TriangleTriangleIntersection(Vector3 a, Vector3 b, Vector3 c,
            Vector3 p, Vector3 q, Vector3 r)
        {
            // edges of the triangles cross each other
            if (LineSegmentIntersection(a, b, p, q)) { return true; }
            if (LineSegmentIntersection(a, b, q, r)) { return true; }
            if (LineSegmentIntersection(a, b, r, p)) { return true; }
            if (LineSegmentIntersection(b, c, p, q)) { return true; }
            if (LineSegmentIntersection(b, c, q, r)) { return true; }
            if (LineSegmentIntersection(b, c, r, p)) { return true; }
            if (LineSegmentIntersection(c, a, p, q)) { return true; }
            if (LineSegmentIntersection(c, a, q, r)) { return true; }
            if (LineSegmentIntersection(c, a, r, p)) { return true; }
            // one triangle is included completely inside the other
            if (IsPointInTriangle(a, p, q, r)) { return true; }
            if (IsPointInTriangle(p, a, b, c)) { return true; }
            return false;
        }


        // Check if two line segments intersect. This is a pure math helper.
        bool LineSegmentIntersection(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
        {
            Vector3 a = p2 - p1;
            Vector3 b = p3 - p4;

            float c = a.z * b.x - a.x * b.z;

            // Parallel segments, including overlapping collinear ones, count as not crossing.
            if (c == 0.0f) { return false; }

            Vector3 d = p1 - p3;
            float ua = b.z * d.x - b.x * d.z;
            float ub = a.x * d.z - a.z * d.x;

            // ua/c and ub/c are positions along each segment from 0 to 1. Comparing against c
            // avoids a division and works for either sign, with endpoints included.
            if (c > 0.0f)
            {
                if (ua < 0.0f || ua > c) { return false; }
            }
            else if (ua > 0.0f || ua < c) { return false; }

            if (c > 0.0f)
            {
                if (ub < 0.0f || ub > c) { return false; }
            }
            else if (ub > 0.0f || ub < c) { return false; }

            return true;
        }

	}
}
