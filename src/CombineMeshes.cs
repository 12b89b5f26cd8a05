/*
 * Holds only an asset folder path, set by default to a level's world data folder. It has no
 * behaviour.
 */
using UnityEngine;
using JALVIVIK.DirtyRace;

public class CombineMeshes : MonoBehaviour
{
    public string path = "Assets/JALVIVIK/DirtyRace/Levels/WorldData/Gutta_V2/";
}
