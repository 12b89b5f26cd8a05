/*
 * Empty mouse message handlers that Unity calls for this object's collider.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestMouseOnRigidbody : MonoBehaviour
{
	private void OnMouseEnter() {
		
	}

	private void OnMouseDown() {
		
	}

	private void OnMouseUp() {
		
	}

	private void OnMouseExit() {
		
	}
}
