using System;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class PaintPanel : MonoBehaviour, IFocusHandler
	{
		private void Awake()
		{
			if (base.gameObject.name == "BodyPaintPanel")
			{
				this.bodyMode = true;
			}
			this.canvasGroup = base.transform.GetComponent<CanvasGroup>();
		}

		private void OnEnable()
		{
			this.serviceicon = base.gameObject.transform.parent.parent.gameObject.GetComponent<ServiceIcon>();
			this.SetCrosshairInitialPosition();
			FocusManager.Instance.ShowHints(Hint.Origin.BottomLeft, Hint.Orientation.Vertical, HintID.ServicePanelPaint, new Vector2(0f, 90f), new Hint[]
			{
				new Hint("common.hint.close", "UICancel", Array.Empty<string>()),
				new Hint("common.hint.select", "UISubmit", Array.Empty<string>()),
				new Hint("common.hint.colorslider", "UIPrev", new string[]
				{
					"UINext"
				}),
				new Hint("common.hint.colorselector", "UIPagePrev", new string[]
				{
					"+",
					"UISecondary"
				})
			});
			FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, base.gameObject);
		}

		private void OnDisable()
		{
			FocusManager.Instance.SubtractCanvasGroupFromActiveLayer(this, null);
		}

		private void Update()
		{
			Rewired.Player playerInput = PlayerController.playerInput;
			if (playerInput != null)
			{
				if (Mathf.Abs(playerInput.GetAxis(UIKeyCodes.UIPagePrev.GetString())) > 0.2f)
				{
					Vector3 position = this.crossHair.transform.position;
					float axis = playerInput.GetAxis(UIKeyCodes.UIHorizontalSecondary.GetString());
					float axis2 = playerInput.GetAxis(UIKeyCodes.UIVerticalSecondary.GetString());
					float num = 60f;
					if (Mathf.Abs(axis) > 0.2f)
					{
						position.x += num * axis * Time.deltaTime;
					}
					if (Mathf.Abs(axis2) > 0.2f)
					{
						position.y += num * axis2 * Time.deltaTime;
					}
					Rect rect = this.ColorPaletteWorldRect();
					if (!rect.Contains(position))
					{
						position.x = Mathf.Max(position.x, rect.xMin);
						position.x = Mathf.Min(position.x, rect.xMax);
						position.y = Mathf.Max(position.y, rect.yMin);
						position.y = Mathf.Min(position.y, rect.yMax);
					}
					this.crossHair.transform.position = position;
					this.UpdateCrosshairPos();
				}
				float axis3 = playerInput.GetAxis(UIKeyCodes.UIPrev.GetString());
				float axis4 = playerInput.GetAxis(UIKeyCodes.UINext.GetString());
				if (Mathf.Abs(axis3) > 0.2f)
				{
					this.colorSlider.value -= axis3 * 0.5f * Time.deltaTime;
				}
				if (Mathf.Abs(axis4) > 0.2f)
				{
					this.colorSlider.value += axis4 * 0.5f * Time.deltaTime;
				}
			}
			float value = this.colorSlider.value;
			this.sliderColor = this.gradient.Evaluate(value);
			this.colorPalette.color = this.sliderColor;
			this.GetFinalColor();
		}

		private void GetFinalColor()
		{
			Color b = Color.Lerp(Color.white, this.sliderColor, this.crossHairHorizontalPos);
			Color color = Color.Lerp(Color.black, b, this.crossHairVerticalPos);
			if (this.bodyMode)
			{
				this.serviceicon.bodyColor = color;
			}
			else
			{
				this.serviceicon.stripeColor = color;
			}
			this.serviceicon.UpdateValue();
		}

		private void SetCrosshairInitialPosition()
		{
			Color color;
			if (this.bodyMode)
			{
				color = this.serviceicon.bodyColor;
			}
			else
			{
				color = this.serviceicon.stripeColor;
			}
			float num = 0f;
			float num2 = 0f;
			float num3 = 0f;
			Color.RGBToHSV(color, out num, out num2, out num3);
			this.colorSlider.value = num;
			Rect rect = this.ColorPaletteWorldRect();
			this.crossHair.transform.position = new Vector2(rect.xMin + (rect.xMax - rect.xMin) * num2, rect.yMin + (rect.yMax - rect.yMin) * num3);
			this.UpdateCrosshairPos();
		}

		private void UpdateCrosshairPos()
		{
			Rect rect = this.ColorPaletteWorldRect();
			float num = this.crossHair.transform.position.x - rect.xMin;
			float num2 = this.crossHair.transform.position.y - rect.yMin;
			this.crossHairHorizontalPos = num / rect.width;
			this.crossHairVerticalPos = num2 / rect.height;
		}

		public void OnMouseClick()
		{
			this.crossHair.transform.position = Input.mousePosition;
			this.UpdateCrosshairPos();
		}

		public void OnMouseDrag()
		{
			Rect rect = this.ColorPaletteWorldRect();
			Vector3 mousePosition = Input.mousePosition;
			if (!rect.Contains(mousePosition))
			{
				mousePosition.x = Mathf.Max(mousePosition.x, rect.xMin);
				mousePosition.x = Mathf.Min(mousePosition.x, rect.xMax);
				mousePosition.y = Mathf.Max(mousePosition.y, rect.yMin);
				mousePosition.y = Mathf.Min(mousePosition.y, rect.yMax);
			}
			this.crossHair.transform.position = mousePosition;
			this.UpdateCrosshairPos();
		}

		private Rect ColorPaletteWorldRect()
		{
			RectTransform rectTransform = this.colorPalette.rectTransform;
			Vector3[] array = new Vector3[4];
			rectTransform.GetWorldCorners(array);
			return new Rect(array[0], array[2] - array[0]);
		}

		public FindFocusResult FindFocus(bool force)
		{
			return FindFocusResult.UNIMPLEMENTED;
		}

		public void EnableInteraction()
		{
			this.canvasGroup.interactable = true;
		}

		public void DisableInteraction()
		{
			this.canvasGroup.interactable = false;
		}

		public bool HasButton(Button button)
		{
			CanvasGroup componentInParent = button.gameObject.GetComponentInParent<CanvasGroup>();
			return componentInParent != null && this.HasCanvasGroup(componentInParent);
		}

		public bool HasObject(GameObject obj)
		{
			CanvasGroup componentInParent = obj.GetComponentInParent<CanvasGroup>();
			return componentInParent != null && this.HasCanvasGroup(componentInParent);
		}

		public bool HasCanvasGroup(CanvasGroup cg)
		{
			return this.canvasGroup == cg;
		}

		public Transform GetTransform()
		{
			return base.transform;
		}

		public ColorPickerImage colorPalette;

		public Gradient gradient;

		public Slider colorSlider;

		public Image crossHair;

		public bool bodyMode;

		private Color sliderColor;

		private float crossHairHorizontalPos;

		private float crossHairVerticalPos;

		private ServiceIcon serviceicon;

		private CanvasGroup canvasGroup;
	}
}
