/*
 * Component that Unity keeps paired with a MeshFilter on the same GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class ExportMesh : MonoBehaviour {
}
