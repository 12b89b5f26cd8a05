/*
 * Component that runs in edit mode and is picked as the scene selection base.
 */
using UnityEngine;
using JALVIVIK.DirtyRace;

[ExecuteInEditMode]
[SelectionBase]
public class GrassGenerator : MonoBehaviour {
}
