/*
 * Category selector page: Init lays out one button per category in a grid cloned from the
 * CategorySelector_Item template, each with an icon and a localized title, and Catalog later fills
 * in each button's page range through SetPages. No category is merged or skipped, so a button's
 * index equals its category's position in the categories list. That position is the index
 * Catalog.CreateCategoryItems passes to SetPages.
 */
namespace JALVIVIK.DirtyRace
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class CatalogPageCategories : CatalogPage
	{
		[Header("Sprite references")]
		public Sprite categoryCooling;
		public Sprite categoryElectric;
		public Sprite categoryMotorElectric;
		public Sprite categoryInterior;
		public Sprite categoryEngine;
		public Sprite categoryBrake;
		public Sprite categoryFilter;
		public Sprite categorySuspension;
		public Sprite categoryDrive;
		public Sprite categorySwaybar;
		public Sprite categoryBattery;
		public Sprite categoryGear;
		public Sprite categoryExhaust;
		public Sprite categorySupercharger;
		public Sprite categorySteering;
		public Sprite categoryWing;
		public Sprite categoryCarburetor;
		public Sprite categoryRim;
		public Sprite categoryTire;
		public Sprite categoryWheel;

		/// <summary>
		/// Number of buttons per row before wrapping.
		/// </summary>
		public int itemsPerRow = 5;

		private List<GameObject> buttons = new List<GameObject>();

		private void OnEnable()
		{
		}

		#region public methods
		public void Init(List<Shop.Category> categories)
		{
			// The grid starts at the CategorySelector_Item_First child, or at (0, 0) when that
			// child or its RectTransform is missing.
			Vector2 pos = GetPostition("CategorySelector_Item_First");

			int itemsPerRowCounter = 0;

			foreach (var category in categories)
			{
				var button = GetObject("CategorySelector_Item", this.transform);

				button.SetActive(true);

				buttons.Add(button);

				RectTransform rt = button.GetComponent<RectTransform>();

				rt.anchoredPosition = pos;

				var images = button.GetComponentsInChildren<Image>();

				foreach (var img in images)
				{
					if (img.name == "Icon_Category")
					{
						UpdateCategoryImage(img, category);
					}
				}

				var texts = button.GetComponentsInChildren<Text>();

				foreach (var text in texts)
				{
					// Both title text names receive the same localized key, for example
					// vcomp.category.Brake.
					if (text.name == "Text_CategoryTitle" || text.name == "Text_Name")
					{
						text.text = string.Format("vcomp.category.{0}", category.ToString()).i18n();
					}
				}

				// Wraps the same way as the brand grid: with 5 per row and 80-wide, 60-high
				// buttons starting at (10, 0), the first five sit at x 10, 90, 170, 250 and 330,
				// and the sixth goes back to (10, -60).
				pos.x += rt.sizeDelta.x;

				itemsPerRowCounter++;

				if(itemsPerRowCounter == itemsPerRow)
				{
					pos.x -= rt.sizeDelta.x * itemsPerRow;
					pos.y -= rt.sizeDelta.y;

					itemsPerRowCounter = 0;
				}
			}
		}

		/// <summary>
		/// Same contract as CatalogPageBrands.SetPages: out-of-range indices are ignored, and
		/// firstPage is the zero-based jump target stored in ButtonHelper.data.
		/// </summary>
		public void SetPages(int index, int firstPage, string pages)
		{
			if (index < 0 || index >= buttons.Count)
			{
				return;
			}

			var button = buttons[index];

			var texts = button.GetComponentsInChildren<Text>();
			foreach (var text in texts)
			{
				if (text.name == "Text_PageNum")
				{
					text.text = pages;
				}
			}

			ButtonHelper helper = button.GetComponentInChildren<ButtonHelper>();
			if(helper != null)
			{
				helper.data = firstPage.ToString();
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Two categories map to differently named sprites: Booster uses categorySupercharger and
		/// Body uses categoryWing. Categories without a case keep the template sprite.
		/// </summary>
		private void UpdateCategoryImage(Image image, Shop.Category category)
		{
			switch (category)
			{
				case Shop.Category.Cooling:
					image.sprite = categoryCooling;
					break;
				case Shop.Category.Electric:
					image.sprite = categoryElectric;
					break;
				case Shop.Category.MotorElectric:
					image.sprite = categoryMotorElectric;
					break;
				case Shop.Category.Interior:
					image.sprite = categoryInterior;
					break;

				case Shop.Category.Engine:
					image.sprite = categoryEngine;
					break;
				case Shop.Category.Brake:
					image.sprite = categoryBrake;
					break;
				case Shop.Category.Filter:
					image.sprite = categoryFilter;
					break;
				case Shop.Category.Suspension:
					image.sprite = categorySuspension;
					break;
				case Shop.Category.Drive:
					image.sprite = categoryDrive;
					break;
				case Shop.Category.Swaybar:
					image.sprite = categorySwaybar;
					break;
				case Shop.Category.Battery:
					image.sprite = categoryBattery;
					break;
				case Shop.Category.Gear:
					image.sprite = categoryGear;
					break;
				case Shop.Category.Exhaust:
					image.sprite = categoryExhaust;
					break;
				case Shop.Category.Booster:
					image.sprite = categorySupercharger;
					break;

				case Shop.Category.Steering:
					image.sprite = categorySteering;
					break;
				case Shop.Category.Body:
					image.sprite = categoryWing;
					break;
				case Shop.Category.Carburetor:
					image.sprite = categoryCarburetor;
					break;

				case Shop.Category.Rim:
					image.sprite = categoryRim;
					break;
				case Shop.Category.Tire:
					image.sprite = categoryTire;
					break;
				case Shop.Category.Wheel:
					image.sprite = categoryWheel;
					break;
			}

			// Resizes the icon to the chosen sprite's native size, so sprites of different sizes
			// are not stretched to the template's box.
			image.SetNativeSize();
		}
		#endregion
	}
}
