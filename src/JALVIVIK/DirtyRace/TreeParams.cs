namespace JALVIVIK.DirtyRace
{
    // Terrain tree settings for one quality level.
    [System.Serializable]
    public struct TreeParams
    {
        public float treeDistance;
        public float billboardStart;
        public float fadeLength;
        public int maxTreeMeshes;
    }
}
