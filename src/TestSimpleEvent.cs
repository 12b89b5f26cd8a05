/*
 * Empty public methods that can serve as UnityEvent targets for enter, exit and click.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestSimpleEvent : MonoBehaviour
{
	public void OnEnter() {
		
	}

	public void OnExit() {
		
	}

	public void OnClick() {
		
	}
}
