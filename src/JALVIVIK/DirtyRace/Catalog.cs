/*
 * Builds a paged shop catalog from ShopProperties and lets the player page through it. Init clones
 * named templates into pagesContainter in a fixed order: an optional cover, an optional brand
 * selector with each brand's pages, the category selector with each category's item pages, and
 * then a Search page if its template exists. As each page is built, Init records jump targets as
 * zero-based page indices. The pageIndex setter is where all navigation ends up: it clamps the
 * index, updates the arrow buttons and calls UpdateCatalog so that only that page is shown.
 * ProcessUIEvent maps GM UI event names onto pageIndex, and the focus methods expose the root
 * CanvasGroup and each page's CanvasGroup to FocusManager.
 */
namespace JALVIVIK.DirtyRace
{
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.UI;

	using Vehicle;

	public class Catalog : MonoBehaviour, IFocusHandler
	{
		#region public fields
		public GameObject categoriesButton;
		public Transform pagesContainter;
		public Transform templates;
		public GameObject gotoBrandsIcon;

		public Button nextPage;
		public Image nextPageIcon;

		public Button prevPage;
		public Image prevPageIcon;
		#endregion

		#region private fields
		/// <summary>
		/// Pages in display order; a page's position here is the pageIndex that shows it, and its
		/// printed number is that position + 1.
		/// </summary>
		private List<GameObject> pages = new List<GameObject>();
		/// <summary>
		/// Holds the catalog's own CanvasGroup (added in Awake) followed by one group for each
		/// CatalogPage added in AddPage; the interaction toggles and ownership checks run over this
		/// list.
		/// </summary>
		private List<CanvasGroup> canvasGroups = new List<CanvasGroup>();

		private CatalogPageSearch searchPage;
		#endregion

		#region public fields
		[HideInInspector]
		public float priceFactor = 1.0F;
		#endregion

		#region public properties
		#region public properties
		[HideInInspector]
		public List<Brand> brands;
		[HideInInspector]
		public List<Shop.Category> categories;
		#endregion

		private CatalogFilter catalogFilter;
		#endregion

		/// <summary>
		/// Zero-based targets of the catalog_euroa and catalog_wheels events; -1 means no such page
		/// was built, and the event is then ignored.
		/// </summary>
		private int euroaPageIndex = -1;
		private int wheelsPageIndex = -1;

		#region properties
		private int m_pageIndex;
		public int pageIndex
		{
			get
			{
				return m_pageIndex;
			}

			// Clamps to 0..pages.Count - 1, so with 12 pages a value of 15 becomes 11 and -1
			// becomes 0, which lets the prev/next events overshoot. It then disables and dims
			// (alpha 0.3) any arrow that cannot move further and refreshes which page is visible.
			set
			{
				this.m_pageIndex = value;

				if(m_pageIndex < 0)
				{
					this.m_pageIndex = 0;
				}
				else if(m_pageIndex >= pages.Count)
				{
					this.m_pageIndex = pages.Count - 1;
				}

				if(pageIndex == 0)
				{
					this.prevPage.interactable = false;
					this.prevPageIcon.color = new Color(1.0F, 1.0F, 1.0F, 0.3F);
				}
				else
				{
					this.prevPage.interactable = true;
					this.prevPageIcon.color = new Color(1.0F, 1.0F, 1.0F);
				}

				if(m_pageIndex >= pages.Count - 1)
				{
					this.nextPage.interactable = false;
					this.nextPageIcon.color = new Color(1.0F, 1.0F, 1.0F, 0.3F);
				}
				else
				{
					this.nextPage.interactable = true;
					this.nextPageIcon.color = new Color(1.0F, 1.0F, 1.0F);
				}

				UpdateCatalog();
			}
		}
		#endregion

		/// <summary>
		/// Indices of the brand and category selector pages, read from pages.Count just before Init
		/// adds each selector.
		/// </summary>
		private int brandsPageIndex;
		private int categoriesPageIndex;

		#region mono
		void Awake()
		{
			// The root group is added first, so the interaction toggles cover the catalog's own
			// controls as well as its pages.
			var canvasGroup = this.transform.GetComponent<CanvasGroup>();

			canvasGroups.Add(canvasGroup);
		}

		void OnEnable()
		{
			this.templates.gameObject.SetActive(false);

			// Subscribed only while enabled; OnDisable removes the same handler, so a disabled
			// catalog ignores UI events.
			GM.OnUIEvent += ProcessUIEvent;

			FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, this.gameObject);
		}

		void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
		}
		#endregion

		public void ProcessUIEvent(string eventName, string data)
		{
			// While the search page, the last one added, is shown and its name field is being
			// edited, every catalog event is dropped, so navigation cannot leave the page during
			// editing.
			if(pageIndex == pages.Count - 1 && searchPage != null)
			{
				if(searchPage.NameEditing == true)
				{
					return;
				}
			}
			switch(eventName)
			{
				case "catalog_next_page":
				{
					pageIndex++;
					break;
				}
				case "catalog_prev_page":
				{
					pageIndex--;
					break;
				}
				case "catalog_search":
				{
					pageIndex = pages.Count - 1;
					break;
				}
				case "catalog_goto_page":
				{
					// data is a zero-based page index, the same form as the firstPage - 1 value
					// the selectors store; text that does not parse is ignored, and out-of-range
					// numbers are clamped by the setter.
					int page = 0;

					if(int.TryParse(data, out page))
					{
						pageIndex = page;
					}

					break;
				}
				case "catalog_wheels":
				{
					if(this.wheelsPageIndex != -1)
						pageIndex = this.wheelsPageIndex;

					break;
				}
				case "catalog_euroa":
				{
					if(this.euroaPageIndex != -1)
						pageIndex = this.euroaPageIndex;

					break;
				}
				case "catalog_brands":
				{
					pageIndex = this.brandsPageIndex;

					break;
				}
				case "catalog_categories":
				{
					pageIndex = this.categoriesPageIndex;

					break;
				}
			}
		}

		#region public methods
		/// <summary>
		/// Page order and every stored index depend on pages.Count at each step, so the order of
		/// the calls below fixes the catalog layout.
		/// </summary>
		public void Init(ShopProperties properties)
		{
			this.priceFactor = properties.priceFactor;

			this.brands = properties.brands;
			this.categories = properties.categories;

			// The filter is found by type name inside JALVIVIK.DirtyRace, for example
			// CatalogFilterBurnuNoordu, and attached as a component before any items page is
			// built, because the brand and category item queries both receive it.
			if(!string.IsNullOrEmpty(properties.filter))
			{
				this.catalogFilter = (CatalogFilter)gameObject.AddComponent(
					System.Type.GetType("JALVIVIK.DirtyRace." + properties.filter));
			}

			foreach(Brand brand in brands)
			{
				GM.Instance.Shop.ParseBrand(brand);
			}

			CreateExtraPage(properties.catalogCover);

			GameObject searchPage = null;

			this.gotoBrandsIcon.SetActive(properties.catalogBrandPages);
			if(properties.catalogBrandPages)
			{
				// Read before CreateBrandSelector adds its page, so this is that page's index.
				brandsPageIndex = pages.Count;

				var brandSelector = CreateBrandSelector();

				if(brandSelector != null)
				{
					CreateBrandItems(brandSelector);
				}	
			}

			this.categoriesPageIndex = pages.Count;

			var categorySelector = CreateCategorySelector();

			CreateCategoryItems(categorySelector);

			searchPage = GetObject("Search", this.pagesContainter);
			if(searchPage != null)
			{
				this.searchPage = searchPage.GetComponent<CatalogPageSearch>();

				if(this.searchPage != null)
				{
					this.searchPage.filter = this.catalogFilter;
				}

				AddPage(searchPage);
			}

			// Shows the first page and sets the arrow states; assigning the property runs the
			// setter even though the field is already 0.
			pageIndex = 0;
		}

		/// <summary>
		/// Activates only the current page; if focus was inside this catalog, focus is looked up
		/// again so that it moves onto the page now shown.
		/// </summary>
		private void UpdateCatalog()
		{
			for(int i = 0; i < pages.Count; i++)
			{
				var focused = FocusManager.Instance.FocusedCanvasGroup();

				this.pages[i].SetActive(i == pageIndex);

				if(focused && canvasGroups.Contains(focused))
				{
					FocusManager.Instance.FindFocus(this);
				}
			}
		}

		public void CreateExtraPage(string page)
		{
			if(IsTemplateExists(page))
			{
				var pageObject = GetObject(page, this.pagesContainter);

				if(pageObject != null)
				{
					AddPage(pageObject);
				}
			}
		}

		/// <summary>
		/// Returns null when the template or its CatalogPageBrands component is missing; in the
		/// second case the page has already been added.
		/// </summary>
		public CatalogPageBrands CreateBrandSelector()
		{
			var pageObject = GetObject("BrandSelector", this.pagesContainter);
			if(pageObject == null)
			{
				return null;
			}
			AddPage(pageObject);

			var selector = pageObject.GetComponent<CatalogPageBrands>();
			if(selector == null)
			{
				return null;
			}

			selector.Init(this.brands);

			return selector;
		}

		public CatalogPageCategories CreateCategorySelector()
		{
			var pageObject = GetObject("CategorySelector", this.pagesContainter);

			if(pageObject == null)
			{
				return null;
			}

			AddPage(pageObject);

			var selector = pageObject.GetComponent<CatalogPageCategories>();
			if(selector == null)
			{
				return null;
			}

			selector.Init(this.categories);

			return selector;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Each added page takes the next index. Pages with a CatalogPage component also get a new
		/// CanvasGroup that is registered for interaction and focus checks, and their printed
		/// number is pages.Count after the add.
		/// </summary>
		private void AddPage(GameObject page)
		{
			this.pages.Add(page);

			var catalogPage = page.GetComponent<CatalogPage>();

			if(catalogPage != null)
			{
				catalogPage.canvasGroup = page.AddComponent<CanvasGroup>();

				canvasGroups.Add(catalogPage.canvasGroup);

				catalogPage.pageNumber = pages.Count;
				catalogPage.templates = this.templates;
				catalogPage.catalog = this;
			}
		}

		private void CreateBrandItems(CatalogPageBrands selector)
		{
			// Counts selector buttons and advances only for processed brands, matching
			// CatalogPageBrands.Init, which also makes one button for Euroa1 and Euroa2 together.
			int selectorIndex = 0;

			bool euroaExists = false;

			for (int brandIndex = 0; brandIndex < brands.Count; brandIndex++)
			{
				var brand = brands[brandIndex];


				ShopItem[] shopItems;

				// Euroa1 and Euroa2 share one section: whichever appears first builds it with the
				// items of both brands, and the other is skipped.
				if(brand == Brand.Euroa1 || brand == Brand.Euroa2)
				{
					if(euroaExists)
					{
						continue;
					}

					euroaExists = true;

					shopItems = GM.Instance.Shop.GetItemsByBrand(catalogFilter, false, 
						Brand.Euroa1, Brand.Euroa2);

					// Set before the optional cover page is created, so the jump lands on the
					// Brand_ cover if one exists and on the first items page otherwise.
					euroaPageIndex = pages.Count;
				}
				else
				{
					shopItems = GM.Instance.Shop.GetItemsByBrand(catalogFilter, true, brand);
				}

				// One-based number of the next page to be added. Example: with 5 pages so far, a
				// cover plus two items pages gives firstPage 6 and lastPage 8, the label "6-8",
				// and SetPages receives index 5.
				var firstPage = pages.Count + 1;

				var template = "Brand_" + brand.ToString();

				CreateExtraPage(template);

				var lastCategory = Shop.Category.None;

				// The first items page starts with Category.None; each page opened on overflow
				// receives the category of the last item placed before the break.
				CatalogPageItems currentPage = AddItemPage(brand.ToString(), lastCategory.ToString());;

				foreach (var item in shopItems)
				{
					// An item that does not fit opens a new page and is placed there without being
					// checked again.
					if(currentPage.HasSpaceForItem(item, true) == false)
					{
						currentPage = AddItemPage(brand.ToString(), lastCategory.ToString());
					}

					currentPage.AddItem(item, true);

					lastCategory = item.category;
				}

				var lastPage = pages.Count;

				var swithNumber = firstPage == lastPage ? firstPage.ToString() :
					string.Format("{0}-{1}", firstPage, lastPage);

				selector.SetPages(selectorIndex, firstPage - 1, swithNumber);

				selectorIndex++;
			}
		}

		private void CreateCategoryItems(CatalogPageCategories selector)
		{
			// Categories get no cover page and nothing is merged, so the selector button index
			// equals categoryIndex.
			for (int categoryIndex = 0; categoryIndex < categories.Count; categoryIndex++)
			{
				var category = categories[categoryIndex];

				VComponent lastItemType = VComponent.None;

				var currentPage = AddItemPage(category.ToString(), lastItemType.ToString());

				// Read after the first items page is added, so this is already that page's
				// one-based number; with 20 earlier pages, firstPage is 21 and SetPages gets index
				// 20.
				var firstPage = pages.Count;

				if(category == Shop.Category.Wheel)
				{
					this.wheelsPageIndex = pages.Count - 1;
				}

				foreach (var item in GM.Instance.Shop.GetItemsByCategory(catalogFilter, category, Shop.OrderBy.TYPE, ref this.brands))
				{
					if (currentPage.HasSpaceForItem(item, false) == false)
					{
						currentPage = AddItemPage(category.ToString(), lastItemType.ToString());
					}

					currentPage.AddItem(item, false);

					lastItemType = item.type;
				}

				var lastPage = pages.Count;

				var switchNumber = firstPage == lastPage ? firstPage.ToString() :
					string.Format("{0}-{1}", firstPage, lastPage);

				selector.SetPages(categoryIndex, firstPage - 1, switchNumber);
			}
		}

		/// <summary>
		/// Needs an "Items" template carrying CatalogPageItems; the clone is renamed Items_
		/// followed by the header.
		/// </summary>
		private CatalogPageItems AddItemPage(string header, string lastCategory)
		{
			var page = GetObject("Items", this.pagesContainter);

			page.name = "Items_" + header;

			AddPage(page);

			var itemsPage = page.GetComponent<CatalogPageItems>();

			itemsPage.InitPage(header, lastCategory);

			return itemsPage;
		}
			

		/// <summary>
		/// Clones the first template child with the given name under parent, keeping its local
		/// layout; unlike CatalogPage.GetObject, it leaves the active state as cloned, because
		/// UpdateCatalog decides which page is active. Returns null when no template matches.
		/// </summary>
		private GameObject GetObject(string pageName, Transform parent)
		{
			foreach (var template in templates)
			{
				var tr = (Transform)template;

				if (tr.name == pageName)
				{
					var copy = GameObject.Instantiate(tr.gameObject);

					copy.name = pageName;

					copy.transform.SetParent(parent, false);

					return copy;
				}
			}

			return null;
		}

		private bool IsTemplateExists(string pageName)
		{
			foreach (var item in this.templates)
			{
				if(((Transform)item).name == pageName)
				{
					return true;
				}
			}

			return false;
		}
		#endregion

		#region FocusCanvas implementation
		/// <summary>
		/// Fails when the page shown has no CatalogPage or when that page has no Button to focus.
		/// </summary>
		public FindFocusResult FindFocus(bool force)
		{
			CatalogPage page = pages[pageIndex].GetComponent<CatalogPage>();

			if(page == null)
			{
				return FindFocusResult.FAIL;
			}

			if(page != null && page.FindFocus() == false)
			{
				return FindFocusResult.FAIL;
			}

			return FindFocusResult.SUCCESS;
		}

		public void EnableInteraction()
		{
			foreach (var canvasGroup in canvasGroups)
			{
				canvasGroup.interactable = true;
			}
		}

		public void DisableInteraction()
		{
			foreach (var canvasGroup in canvasGroups)
			{
				canvasGroup.interactable = false;
			}
		}

		/// <summary>
		/// A control belongs to the catalog when its nearest CanvasGroup up the hierarchy, itself
		/// included, is in canvasGroups; a control under any other nested group counts as outside.
		/// </summary>
		public bool HasButton(Button button)
		{
			CanvasGroup comp = button.gameObject.GetComponentInParent<CanvasGroup>();

			return comp != null && HasCanvasGroup(comp);
		}

		public bool HasObject(GameObject obj)
		{
			CanvasGroup comp = obj.GetComponentInParent<CanvasGroup>();

			return comp != null && HasCanvasGroup(comp);
		}

		public bool HasCanvasGroup(CanvasGroup cg)
		{
			foreach (var canvasGroup in canvasGroups)
			{
				if(canvasGroup == cg)
				{
					return true;
				}
			}

			return false;
		}

		public Transform GetTransform()
		{
			return transform;
		}
		#endregion
	}
}
