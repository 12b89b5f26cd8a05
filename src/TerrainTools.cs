/*
 * Projects a point onto the active terrain beneath it. The first terrain whose XZ footprint
 * contains the point supplies the height.
 */
using UnityEngine;

public class TerrainTools : MonoBehaviour
{
    public static Vector3 GetGroundPosition(Vector3 pos)
    {
        Vector3 xz = new Vector3(pos.x, 0f, pos.z);

        foreach (Terrain t in Terrain.activeTerrains)
        {
            Vector3 size = new Vector3(t.terrainData.size.x, 1f, t.terrainData.size.z);
            // The footprint box is centred at y = 0 with height 1, so the flattened point at y = 0
            // always falls inside vertically. For example, a terrain at x 100, z 200 of size 500
            // covers x 100 to 600 and z 200 to 700.
            Vector3 center = new Vector3(t.transform.position.x + size.x / 2f, 0f, t.transform.position.z + size.z / 2f);
            Bounds bounds = new Bounds(center, size);

            if (bounds.Contains(xz))
            {
                // SampleHeight is relative to the terrain's own position, so the terrain's y
                // offset is added.
                float height = t.SampleHeight(pos) + t.transform.position.y;
                Vector3 projection = new Vector3(pos.x, height, pos.z);

                return projection;
            }
        }

        // No terrain covers the point, so it is returned unchanged.
        return pos;
    }

    public static float GetGroundHeight(Vector3 pos)
    {
        foreach (Terrain t in Terrain.activeTerrains)
        {
            Vector3 size = new Vector3(t.terrainData.size.x, 1f, t.terrainData.size.z);
            Vector3 center = new Vector3(t.transform.position.x + size.x / 2f, 0f, t.transform.position.z + size.z / 2f);
            Bounds bounds = new Bounds(center, size);

            if (bounds.Contains(new Vector3(pos.x, 0f, pos.z)))
            {
                return t.SampleHeight(pos) + t.transform.position.y;

            }
        }

        // No terrain covers the point, so its own height is kept.
        return pos.y;
    }
}
