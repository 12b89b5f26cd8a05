using UnityEngine;
using JALVIVIK.ExtensionMethods;

[RequireComponent(typeof(MeshFilter))]
public class FinalizeRoad : MonoBehaviour {
}
