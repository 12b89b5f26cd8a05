/*
 * Declares an empty edit-mode ObjPlacer component and a serializable layer holding a source
 * object, a density, a vertical offset range and a scale, defaulting to zero offsets and scale 1.
 */
using UnityEngine;

namespace JALVIVIK.ProRoadObsolete
{
    [ExecuteInEditMode]
    [SelectionBase]
    public class ObjPlacer : MonoBehaviour
    {
    }

    [System.Serializable]
    public class ObjPlacerLayer
    {
        public GameObject sourceObject;

        [Tooltip("object / 10000 m²")]
        public int density;  // trees / 10000 m2

        public float offsetYmin = 0;
        public float offsetYmax = 0;
        public float scale = 1;
    }
}
