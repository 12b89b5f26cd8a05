/*
 * Groups a mesh point's position, normal and UV, compares two points field by field, and hashes on
 * the position alone.
 */
using UnityEngine;

namespace JALVIVIK.AreaCloner
{
	class MPoint
	{
		public Vector3 vertex;
		public Vector3 normal;
		public Vector2 uv;

		public MPoint(Vector3 vertex, Vector3 normal, Vector2 uv)
		{
			this.vertex = vertex;
			this.normal = normal;
			this.uv = uv;
		}

		public bool Equals(MPoint other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return other.vertex == vertex && other.normal == normal && other.uv == uv;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The exact type check means an instance of a subclass never equals an MPoint.
			if (obj.GetType() != typeof(MPoint)) return false;
			return Equals((MPoint)obj);
		}

		public override int GetHashCode()
		{
			// The hash truncates the coordinate sum toward zero, so (1.2, 2.5, 0.9) sums to 4.6
			// and hashes to 4; the normal and UV never affect it.
			return (int)((vertex.x + vertex.y + vertex.z));
		}
	}
}
