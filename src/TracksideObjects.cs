/*
 * Edit-mode component storing an input object, a count, an align flag, rotation and scale, plus a
 * private control-points object.
 */
using UnityEngine;

[ExecuteInEditMode]
[SelectionBase]
public class TracksideObjects : MonoBehaviour
{
    public static string version = "TracksideObjects v0.1.1";

    public GameObject input;

    public int count = 0;

    public bool align = true;

    public Vector3 objectRotation = Vector3.zero;

    public Vector3 objectScale = Vector3.one;

    private GameObject controlPoints;
}
