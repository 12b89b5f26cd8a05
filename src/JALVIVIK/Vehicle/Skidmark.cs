/*
 * Builds a skid strip mesh from pairs of edge points. Each AddPoints call appends one pair and,
 * from the second pair on, two triangles joining it to the previous pair. The V texture coordinate
 * grows with distance travelled. The first pair is transparent, so the mark fades in. Close fades
 * out the last pair, destroys marks that are too short, and empties the working lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Skidmark : MonoBehaviour
	{
		private List<Vector3> vertices = new List<Vector3>();
		private List<int> triangles = new List<int>();
		private List<Color32> colors = new List<Color32>();
		private List<Vector2> uvs = new List<Vector2>();
		private Mesh mesh;
		private MeshFilter meshFilter;

		private void Awake()
		{
			this.meshFilter = this.gameObject.AddComponent<MeshFilter>();
			MeshRenderer mr = this.gameObject.AddComponent<MeshRenderer>();
			mr.material = UnityEngine.Resources.Load<Material>("Materials/Skidmark");
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			this.mesh = new Mesh();
		}

		public void AddPoints(Vector3 p0, Vector3 p1, float width)
		{
			vertices.Add(p0);
			vertices.Add(p1);

			// Example: width 20 becomes 0.1, which scales how fast V advances with distance.
			width = width / 100f / 2f;

			var count = vertices.Count;
			if (count > 2) {
				colors.Add(Color.white);
				colors.Add(Color.white);

				// After the append, the previous pair sits at count-4 and count-3. Only the p0
				// edge's distance sets the V advance for both edges.
				var v1 = p0 - vertices[count - 4];
				var uv = uvs[uvs.Count - 2];
				var uv2 = uvs[uvs.Count - 1];
				var len = v1.magnitude * width;
				uvs.Add(new Vector2(uv.x, uv.y + len));
				v1 = p1 - vertices[count - 3];
				uvs.Add(new Vector2(uv2.x, uv2.y + len));

				// The quad between the pairs is two triangles. Example: on the second call count
				// is 4, giving (2,0,1) and (1,3,2).
				triangles.Add(count - 2);
				triangles.Add(count - 4);
				triangles.Add(count - 3);
				triangles.Add(count - 3);
				triangles.Add(count - 1);
				triangles.Add(count - 2);
			} else {
				uvs.Add(Vector2.zero);
				uvs.Add(new Vector2(1f, 0f));
				colors.Add(Color.clear);
				colors.Add(Color.clear);
			}

			mesh.SetVertices(vertices);
			mesh.SetUVs(0, uvs);
			mesh.SetTriangles(this.triangles, 0);
			mesh.SetColors(this.colors);
			mesh.name = "Skidmark";
			this.meshFilter.mesh = mesh;
		}

		public void Close()
		{
			// Fewer than 8 colours means fewer than four point pairs, and such a mark is
			// destroyed.
			if (colors.Count < 8) {
				GameObject.Destroy(this.gameObject);
			}
			else {
				colors[colors.Count - 1] = Color.clear;
				colors[colors.Count - 2] = Color.clear;
				mesh.SetColors(colors);
				mesh.RecalculateBounds();
				this.meshFilter.mesh = mesh;
				// Marks of four or five pairs are moved to sibling index 200 among their parent's
				// children.
				if (colors.Count < 12) {
					transform.SetSiblingIndex(200);
				}
				// The mesh keeps the uploaded data. A later AddPoints starts a new strip and takes
				// the first-pair branch.
				vertices.Clear();
				triangles.Clear();
				colors.Clear();
				uvs.Clear();
			}
		}

	}
}
