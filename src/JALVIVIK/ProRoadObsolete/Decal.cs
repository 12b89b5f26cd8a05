/*
 * Declares an empty Decal component; Unity adds a MeshFilter and MeshRenderer alongside it.
 */
using UnityEngine;

namespace JALVIVIK.ProRoadObsolete
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class Decal: MonoBehaviour
    {}
}
