using UnityEngine;
using JALVIVIK.ExtensionMethods;

[RequireComponent(typeof(MeshFilter))]
public class ExportMesh : MonoBehaviour {
}
