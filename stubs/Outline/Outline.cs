// Stands in for the outside 3D outline asset the game uses: a component put on a part's 3D model
// (VComp.UseOutline) that draws an outline of the given width and colour around the mesh.
// Plain stand-in: it keeps the values set on it, nothing is drawn.
// Global namespace, as such an asset is reached by the callers without a using.
using UnityEngine;

public class Outline : MonoBehaviour
{
    public float OutlineWidth { get; set; } = 2f;
    public Color OutlineColor { get; set; } = Color.white;
}
