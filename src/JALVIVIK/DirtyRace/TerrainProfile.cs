/*
 * Inspector-tunable terrain detail for each quality level. ContentManager reads one base map
 * distance and one tree setting from here for the current quality, and uses the simple entries for
 * levels it does not name.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class TerrainProfile : MonoBehaviour
    {
        /// <summary>
        /// Distances at which terrain switches to its base map; the defaults rise with quality from
        /// 150 to 1200.
        /// </summary>
        [Header("BaseMapDistance")]
        public float fastestBMD = 150;
        public float fastBMD = 250;
        public float simpleBMD = 400;
        public float goodBMD = 600;
        public float beautifulBMD = 800;
        public float fantasticBMD = 1200;

        /// <summary>
        /// The defaults increase tree distance, billboard start and the number of full-mesh trees
        /// as quality rises.
        /// </summary>
        [Header("Trees")]
        public TreeParams fastest = new TreeParams() { treeDistance = 800, billboardStart = 10, fadeLength = 50, maxTreeMeshes = 50 };
        public TreeParams fast = new TreeParams() { treeDistance = 800, billboardStart = 50, fadeLength = 50, maxTreeMeshes = 50 };
        public TreeParams simple = new TreeParams() { treeDistance = 800, billboardStart = 100, fadeLength = 50, maxTreeMeshes = 60 };
        public TreeParams good = new TreeParams() { treeDistance = 800, billboardStart = 150, fadeLength = 50, maxTreeMeshes = 70 };
        public TreeParams beautyful = new TreeParams() { treeDistance = 1000, billboardStart = 200, fadeLength = 50, maxTreeMeshes = 80 };
        public TreeParams fantastic = new TreeParams() { treeDistance = 1200, billboardStart = 300, fadeLength = 50, maxTreeMeshes = 100 };
    }
}
