/*
 * Makes an avatar clickable: each frame it copies the avatar character's position and rotation,
 * and while enabled it toggles its capsule collider from car-lift UI events. A press that starts
 * off UI and is released within 5 pixels raises a "charlie" UI event and plays a click sound.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Avatar;
using UnityEngine;
using UnityEngine.EventSystems;

public class ActivateAvatar : MonoBehaviour
{
	private bool talk;

	private Vector2 clickPosition = Vector2.zero;

	private CapsuleCollider capsuleCollider;

	private CPAvatar avatar;

	private GameObject model;

	private void Awake()
	{
		avatar = gameObject.GetComponent<CPAvatar>();

		if (avatar != null)
		{
			model = avatar.character;
		}
		else
        {
			model = null;
        }
		capsuleCollider = GetComponent<CapsuleCollider>();
	}

	private void OnEnable()
	{
		GM.OnUIEvent += ProcessUIEvent;

		capsuleCollider = GetComponent<CapsuleCollider>();
	}

	private void OnDisable()
	{
		GM.OnUIEvent -= ProcessUIEvent;
	}

	public void ProcessUIEvent(string eventName, string data)
	{
		switch (eventName)
		{
			// The collider is enabled only when the lift is down; the three other listed lift
			// states disable it, and unlisted events change nothing.
			case "carlift_position_down":
				{
					if (capsuleCollider != null)
						capsuleCollider.enabled = true;

					break;
				}
			case "carlift_position_up":
			case "carlift_moving_up":
			case "carlift_moving_down":
				{
					if (capsuleCollider != null)
						capsuleCollider.enabled = false;

					break;
				}
		}
	}


	private void Start ()
	{
		talk = false;
    }

	private void Update()
	{
		if (model != null)
		{
			transform.position = model.transform.position;
			transform.rotation = model.transform.rotation;
		}
	}

	private void OnMouseExit()
	{
		talk = false;
	}

	private void OnMouseDown()
	{
		if (!EventSystem.current.IsPointerOverGameObject())
		{
			talk = true;
		}
		clickPosition = Input.mousePosition;
	}

	private void OnMouseUp()
	{
		// A release 5 or more pixels from the press point is a drag, not a click; e.g. press at
		// (100,100) and release at (103,104) is exactly 5 away and is ignored.
		bool mouseMoved = Vector3.Distance(Input.mousePosition, clickPosition) >= 5;
		if (talk && !mouseMoved)
		{
			talk = false;

			Mission mission = MissionControl.Instance.Mission;

			// Data is "nojob" only when a mission exists with its job disabled; otherwise it is
			// empty.
			if (mission != null && !mission.IsJobEnabled())
			{
				GM.Instance.Event(GameEventType.UI, "charlie", "nojob");
			}
			else
			{
				GM.Instance.Event(GameEventType.UI, "charlie", "");
			}
			AudioManager.Instance.PlaySound("sfx.ui.onClick");
		}
	}
}
