/*
 * An oil barrel that outlines itself on hover by moving itself and its direct children onto a
 * named layer. A click, meaning a press off UI released under 5 pixels away, shows Charlie's info
 * dialog for the barrel's oil type.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Globalization;
using JALVIVIK;
using JALVIVIK.DirtyRace;

public class ActivateOilBarrel : MonoBehaviour
{
	public string layerName = "Outline";
	private int outlineLayer;
	private int defaultLayer;

	public enum OilTypes
	{
		Normal,
		Sport,
		Racing
	}

	public OilTypes oiltype;

	private bool talk;
	private Vector2 clickPosition = Vector2.zero;

	private void Awake()
	{
		defaultLayer = gameObject.layer;
		outlineLayer = LayerMask.NameToLayer(layerName);
	}


	private void Start ()
	{
		talk = false;
    }

	private void SelectModel(bool isActive)
	{
		int layer = (isActive) ? outlineLayer : defaultLayer;
		
		gameObject.layer = layer;
		
		// Only direct children are re-layered; deeper descendants keep their layer.
		foreach (Transform childObject in transform)
		{
			childObject.gameObject.layer = layer;
		}
	}

	private void OnMouseEnter()
	{
		if (!EventSystem.current.IsPointerOverGameObject())
		{
			SelectModel(true);
		}
	}

	private void OnMouseExit()
	{
		talk = false;
		SelectModel(false);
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
		bool mouseMoved = Vector3.Distance(Input.mousePosition, clickPosition) >= 5;

		if (talk && !mouseMoved)
		{
			SelectModel(false);
			talk = false;


			// With a job active the reminder dialog is shown first, and the oil info dialog still
			// follows it.
			if (GM.Instance.Player.job != null)
			{
				GM.Instance.Dialog("Charlie", "charlie_concentrate_on_job");
			}

			// The key uses the enum name in lowercase, e.g. Sport gives charlie_oil_info_sport.
			GM.Instance.Dialog("Charlie", "charlie_oil_info_" + oiltype.ToString().ToLower(CultureInfo.InvariantCulture));
			AudioManager.Instance.PlaySound("sfx.ui.onClick");
		}
	}
}
