/*
 * Estimates the ground normal at a world point from terrain heights sampled half a unit to either
 * side along x and z, using the active terrain whose footprint holds the point when no terrain is
 * given, and straight up outside every terrain.
 */
using UnityEngine;

namespace JALVIVIK.ObjectPlanter
{
    public static class TerrainTools
    {
        private const float sampleStep = 0.5f;

        // Ground normal at (x, z) of the given terrain, or of the active terrain under that point when none is given; up where there is no terrain.
        public static Vector3 GetNormal(float x, float z, Terrain terrain)
        {
            if (terrain == null)
            {
                terrain = FindTerrain(x, z);
                if (terrain == null)
                {
                    return Vector3.up;
                }
            }

            float left = terrain.SampleHeight(new Vector3(x - sampleStep, 0f, z));
            float right = terrain.SampleHeight(new Vector3(x + sampleStep, 0f, z));
            float back = terrain.SampleHeight(new Vector3(x, 0f, z - sampleStep));
            float front = terrain.SampleHeight(new Vector3(x, 0f, z + sampleStep));

            // Example: heights 1 on the left and 0 on the right give (1, 1, 0) before normalising,
            // a 45° tilt toward +x, the downhill side.
            return new Vector3(left - right, 2f * sampleStep, back - front).normalized;
        }

        private static Terrain FindTerrain(float x, float z)
        {
            foreach (Terrain t in Terrain.activeTerrains)
            {
                Vector3 origin = t.transform.position;
                Vector3 size = t.terrainData.size;
                // Bounds are inclusive, so on a shared edge the first terrain in activeTerrains
                // wins.
                if (x >= origin.x && x <= origin.x + size.x && z >= origin.z && z <= origin.z + size.z)
                {
                    return t;
                }
            }
            return null;
        }
    }
}
