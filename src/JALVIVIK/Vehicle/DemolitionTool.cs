/*
 * Declares an empty MonoBehaviour with no fields or behavior.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle{
	public class DemolitionTool : MonoBehaviour{

	}
}
