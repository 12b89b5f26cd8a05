/*
 * Drives a color picker that edits a ServiceIcon's body or stripe color. A slider picks a base
 * color from a gradient, and a crosshair on the palette image blends it toward white horizontally
 * and toward black vertically. Opening the panel reads the current color back into the slider and
 * crosshair via HSV. Each Update then applies gamepad input, retints the palette and writes the
 * blended color to the icon. Mouse and stick both move the crosshair within the palette's world
 * rectangle, and the focus methods tie the panel's CanvasGroup into FocusManager layers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class PaintPanel : MonoBehaviour, IFocusHandler
	{
		private void Awake()
		{
			// Body mode is chosen by the object's name; any other panel edits the stripe color.
			if (base.gameObject.name == "BodyPaintPanel")
			{
				this.bodyMode = true;
			}
			this.canvasGroup = base.transform.GetComponent<CanvasGroup>();
		}

		private void OnEnable()
		{
			// The ServiceIcon is looked up two levels up each time the panel opens, before the
			// crosshair setup needs it.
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
				// The stick moves the crosshair only while the UIPagePrev axis is held past 0.2.
				// It moves at 60 world units per second at full deflection and stays clamped to
				// the palette.
				if (Mathf.Abs(playerInput.GetAxis(UIKeyCodes.UIPagePrev.GetString())) > 0.2f)
				{
					Vector3 position = this.crossHair.transform.position;
					float horizontalAxis = playerInput.GetAxis(UIKeyCodes.UIHorizontalSecondary.GetString());
					float verticalAxis = playerInput.GetAxis(UIKeyCodes.UIVerticalSecondary.GetString());
					float crosshairSpeed = 60f;
					if (Mathf.Abs(horizontalAxis) > 0.2f)
					{
						position.x += crosshairSpeed * horizontalAxis * Time.deltaTime;
					}
					if (Mathf.Abs(verticalAxis) > 0.2f)
					{
						position.y += crosshairSpeed * verticalAxis * Time.deltaTime;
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
				// Prev and next move the slider by up to 0.5 of its range per second.
				float prevAxis = playerInput.GetAxis(UIKeyCodes.UIPrev.GetString());
				float nextAxis = playerInput.GetAxis(UIKeyCodes.UINext.GetString());
				if (Mathf.Abs(prevAxis) > 0.2f)
				{
					this.colorSlider.value -= prevAxis * 0.5f * Time.deltaTime;
				}
				if (Mathf.Abs(nextAxis) > 0.2f)
				{
					this.colorSlider.value += nextAxis * 0.5f * Time.deltaTime;
				}
			}
			// Runs every frame even without input, so the icon always shows the current blend.
			float value = this.colorSlider.value;
			this.sliderColor = this.gradient.Evaluate(value);
			this.colorPalette.color = this.sliderColor;
			this.GetFinalColor();
		}

		private void GetFinalColor()
		{
			// Example with a pure red base: horizontal 0.5 and vertical 1 give (1, 0.5, 0.5);
			// horizontal 1 and vertical 0.5 give (0.5, 0, 0).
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
			float hue = 0f;
			float saturation = 0f;
			float brightness = 0f;
			// Hue goes to the slider, saturation to the horizontal position and brightness to the
			// vertical one, mirroring the blend in GetFinalColor.
			Color.RGBToHSV(color, out hue, out saturation, out brightness);
			this.colorSlider.value = hue;
			Rect rect = this.ColorPaletteWorldRect();
			this.crossHair.transform.position = new Vector2(rect.xMin + (rect.xMax - rect.xMin) * saturation, rect.yMin + (rect.yMax - rect.yMin) * brightness);
			this.UpdateCrosshairPos();
		}

		private void UpdateCrosshairPos()
		{
			Rect rect = this.ColorPaletteWorldRect();
			float offsetX = this.crossHair.transform.position.x - rect.xMin;
			float offsetY = this.crossHair.transform.position.y - rect.yMin;
			// Fractions of the palette width and height, from 0 to 1 when the crosshair lies
			// inside it.
			this.crossHairHorizontalPos = offsetX / rect.width;
			this.crossHairVerticalPos = offsetY / rect.height;
		}

		public void OnMouseClick()
		{
			// A click takes the raw mouse position without clamping, unlike a drag.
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
			Vector3[] corners = new Vector3[4];
			// The corners come back as bottom-left, top-left, top-right, bottom-right, so corners
			// 0 and 2 give the origin and the size.
			rectTransform.GetWorldCorners(corners);
			return new Rect(corners[0], corners[2] - corners[0]);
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
			// A button or object belongs to this panel when its nearest parent CanvasGroup is this
			// panel's own group.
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
