/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class PhotoRoomHelper:MonoBehaviour
	{
	}
	
}
