/*
 * Empty component with no members; ExecuteInEditMode runs its callbacks in the editor, and
 * SelectionBase makes scene-view clicks on its children select this object.
 */
using UnityEngine;

namespace JALVIVIK.AreaCloner
{
	[ExecuteInEditMode]
	[SelectionBase]

	public class AreaCloner : MonoBehaviour
	{
	}
}
