/*
 * Brand selector page: Init lays out one button per brand in a grid cloned from the
 * BrandSelector_Item template, and Catalog later calls SetPages to give each button its page range
 * and jump index. Euroa1 and Euroa2 collapse into one button, so button indices follow the brands
 * list with the second Euroa entry removed, which Catalog.CreateBrandItems mirrors.
 */
namespace JALVIVIK.DirtyRace
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	using Vehicle;

	public class CatalogPageBrands : CatalogPage
	{
		[Header("Sprite references")]
		public Sprite brandWalea;
		public Sprite brandWanja;
		public Sprite brandButhanbang;
		public Sprite brandJingu;
		public Sprite brandNarnoo;
		public Sprite brandMagura;
		public Sprite brandPanania;
		public Sprite brandEuroa;
		public Sprite brandCamira;
		public Sprite brandKanji;
		public Sprite brandGeneric;
		/// <summary>
		/// Number of buttons per row before the grid wraps.
		/// </summary>
		public int itemsPerRow = 4;

		private List<GameObject> buttons = new List<GameObject>();

		private void OnEnable()
		{
		}

		#region public methods
		public void Init(List<Brand> brands)
		{
			// The grid starts at the position of the BrandSelector_Item_First child, or at (0, 0)
			// if that child or its RectTransform is missing.
			Vector2 pos = GetPostition("BrandSelector_Item_First");

			int itemsPerRowCounter = 0;

			bool euroaExists = false;
			foreach (var brand in brands)
			{
				if(brand == Brand.Euroa1 || brand == Brand.Euroa2)
				{
					if(euroaExists)
					{
						continue;
					}

					euroaExists = true;
				}

				var button = GetObject("BrandSelector_Item", this.transform);

				button.SetActive(true);

				buttons.Add(button);

				RectTransform rt = button.GetComponent<RectTransform>();

				rt.anchoredPosition = pos;

				var images = button.GetComponentsInChildren<Image>();

				foreach (var img in images)
				{
					if (img.name == "Button_Cover_Brand")
					{
						UpdateBrandImage(img, brand);
					}
				}

				var texts = button.GetComponentsInChildren<Text>();

				foreach (var text in texts)
				{
					if (text.name == "Text_Name")
					{
						if(brand == Brand.Euroa1 || brand == Brand.Euroa2)
						{
							// Both Euroa brands share one label key.
							text.text = "vcomp.brand.Euroa".i18n();
						}
						else
						{
							text.text = string.Format("vcomp.brand.{0}", brand.ToString()).i18n();
						}
					}
				}

				// Steps right by the button width; after itemsPerRow buttons it returns to the
				// first column and moves down one button height. With 4 per row and 100 x 50
				// buttons starting at (0, 0), the fifth button lands at (0, -50).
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
		/// Ignores indices that have no button; writes the label into every Text_PageNum child and
		/// stores the zero-based firstPage as text in the button's ButtonHelper.data.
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
		/// Brands without a case keep the sprite copied from the template.
		/// </summary>
		private void UpdateBrandImage(Image image, Brand brand)
		{
			switch (brand)
			{
				case Brand.Walea:
					image.sprite = brandWalea;
					break;
				case Brand.Wanja:
					image.sprite = brandWanja;
					break;
				case Brand.Buthanbang:
					image.sprite = brandButhanbang;
					break;
				case Brand.Narnoo:
					image.sprite = brandNarnoo;
					break;
				case Brand.Jingu:
					image.sprite = brandJingu;
					break;
				case Brand.Magura:
					image.sprite = brandMagura;
					break;
				case Brand.Panania:
					image.sprite = brandPanania;
					break;
				case Brand.Camira:
					image.sprite = brandCamira;
					break;
				case Brand.Kanji:
					image.sprite = brandKanji;
					break;
				case Brand.Euroa1:
				case Brand.Euroa2:
					image.sprite = brandEuroa;
					break;

				case Brand.None:
					image.sprite = brandGeneric;
					break;

				case Brand.MuscleCar:
				case Brand.SmallCar:
				case Brand.Burnu:
				case Brand.NicoOil:
				default:
					break;
			}
		}
		#endregion
	}
}
