/*
 * Makes a shop seller clickable by outlining the avatar's character model and its direct children
 * on hover through a layer switch. A click, a press while GM reports a valid click released under
 * 5 pixels away, opens the "shopseller" dialog under the avatar's name.
 */
using JALVIVIK.Avatar;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.EventSystems;

public class ActivateShopSeller : MonoBehaviour
{
	[SerializeField]
	private CPAvatar avatar;
	public string layerName = "Outline";
	private int outlineLayer;
	private int defaultLayer;
	private GameObject model;
	private bool talk;
	private Vector2 clickPosition = Vector2.zero;

	/// <summary>
	/// Caches the avatar's character model and that model's current layer, which SelectModel
	/// restores on deselect; a null avatar clears the model so highlighting does nothing.
	/// </summary>
	public CPAvatar Avatar
	{
		set
		{
			avatar = value;

			if (avatar != null)
			{
				model = avatar.character;
				if (model != null)
				{
					defaultLayer = model.layer;
				}
			}
			else
			{
				model = null;
			}
		}
	}

	private void Awake()
	{
		// Runs the setter on the serialized avatar so model and defaultLayer are set before any
		// mouse event.
		Avatar = avatar;
		outlineLayer = LayerMask.NameToLayer(layerName);
	}

	private void OnEnable()
	{
	}

	private void SelectModel(bool isActive)
	{
		int layer = (isActive) ? outlineLayer : defaultLayer;

		if (model != null)
		{
			model.layer = layer;

			foreach (Transform childObject in model.transform)
			{
				childObject.gameObject.layer = layer;
			}
		}
	}

	private void Start()
	{
		talk = false;
	}

	private void Update()
	{
	}

	private void OnMouseEnter()
	{
		if (GM.Instance.IsValidClick && GM.Instance.GetUI("ShopUI") == null)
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
		if (GM.Instance.IsValidClick)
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

			GM.Instance.Dialog(avatar.name, "shopseller");
			AudioManager.Instance.PlaySound("sfx.ui.onClick");
		}
	}
}
