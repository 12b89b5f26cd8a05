/*
 * Shows the player's stored vehicle parts in a paged notepad panel with three tabs: a flat list, a
 * view by storage box and a view by part category. The parts come from the static onGetItems
 * event. ApplyFilter filters them by the current mode; they are then sorted and, during an
 * install, split into compatible and incompatible groups. The grid pages write box or category ids
 * into button data, which come back as UI events that ProcessUIEvent turns into a mode change and
 * a rebuild. Each rebuild reads mode, pageIdx, currentBox, currentCategory and the GM install
 * fields, so set these first.
 */
using System;
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Implements IFocusHandler so FocusManager can move controller focus into the buttons of the
	/// current container and switch interaction on and off through this panel's CanvasGroup.
	/// </summary>
	public class NotepadStore : MonoBehaviour, IFocusHandler
	{
		/// <summary>
		/// CreateListItems invokes this with VComponent.All. With no subscriber, or a null result,
		/// it skips the whole listing block, including the page counter and focus update.
		/// </summary>
		public static event OnGetItems onGetItems;

		/// <summary>
		/// Setting the mode restyles the three tab buttons at once, so a mode change shows on the
		/// tabs even before the page is rebuilt.
		/// </summary>
		private Mode mode
		{
			get { return _mode; }
			set
			{
				_mode = value;
				SetTabSprites();
			}
		}
		
		// Use this for initialization
		void Awake()
		{
			// Fetched from this same object and cached. EnableInteraction, DisableInteraction and
			// HasCanvasGroup all work against this one group.
			canvasGroup = transform.GetComponent<CanvasGroup>();
		}

		void OnEnable()
		{
			// Paired with the store_close event sent from OnDisable, so each opening reports both
			// events.
			GM.Instance.Event(GameEventType.UI, "store_open");

			// The UI event handler and the menu button handler are added on every enable and
			// removed in OnDisable, which keeps registrations paired across repeated openings.
			GM.OnUIEvent += this.ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler(this.OnMenuButtonDown);

			// Init always builds the item list and resets only the page. The mode left from the
			// previous opening stays in effect.
			Init();

			// Registered after Init, by which point container holds the freshly built buttons that
			// FindFocus searches.
			FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
		}

		public void Init()
		{
			pageIdx = 0;
			CreateListItems();
			SetTabSprites();
		}

		/// <summary>
		/// Puts all three tabs back to the unselected look, then overrides the tab that matches
		/// mode. Each selector mode shares a tab with its content mode, so BoxSelector and Box both
		/// light the boxes tab. Only the x of each tab icon changes: the selected tab's icon moves
		/// right and the others move left, while y keeps its layout value.
		/// </summary>
		private void SetTabSprites()
		{
			// Highlighted, pressed and selected states all use the hover sprite, so a tab looks
			// the same whether it is hovered, clicked or focused by a controller.
			SpriteState unselectedState = new SpriteState {};
			unselectedState.highlightedSprite = unselectedTabSpriteOver;
			unselectedState.pressedSprite = unselectedTabSpriteOver;
			unselectedState.selectedSprite = unselectedTabSpriteOver;
			
			// Set unselected sprites
			allButton.image.sprite = unselectedTabSprite;
			allButton.spriteState = unselectedState;

			boxesButton.image.sprite = unselectedTabSprite;
			boxesButton.spriteState = unselectedState;

			categoriesButton.image.sprite = unselectedTabSprite;
			categoriesButton.spriteState = unselectedState;

			// Now set selected sprite and icon position
			SpriteState selectedState = new SpriteState {};
			selectedState.highlightedSprite = selectedTabSpriteOver;
			selectedState.pressedSprite = selectedTabSpriteOver;
			selectedState.selectedSprite = selectedTabSpriteOver;

			switch (mode)
			{
				case Mode.List:
				{
					allButton.image.sprite = selectedTabSprite;
					allButton.spriteState = selectedState;
					
					allButtonIconPos.anchoredPosition = new Vector2(14.0f, allButtonIconPos.anchoredPosition.y);
					boxesButtonIconPos.anchoredPosition = new Vector2(-18.0f, boxesButtonIconPos.anchoredPosition.y);
					categoriesButtonIconPos.anchoredPosition = new Vector2(-20.0f, categoriesButtonIconPos.anchoredPosition.y);
					
					break;
				}
				case Mode.BoxSelector:
				case Mode.Box:
				{
					boxesButton.image.sprite = selectedTabSprite;
					boxesButton.spriteState = selectedState;

					allButtonIconPos.anchoredPosition = new Vector2(-20.0f, allButtonIconPos.anchoredPosition.y);
					boxesButtonIconPos.anchoredPosition = new Vector2(13.0f, boxesButtonIconPos.anchoredPosition.y);
					categoriesButtonIconPos.anchoredPosition = new Vector2(-20.0f, categoriesButtonIconPos.anchoredPosition.y);
					
					break;
				}
				case Mode.CategorySelector:
				case Mode.Category:
				{
					categoriesButton.image.sprite = selectedTabSprite;
					categoriesButton.spriteState = selectedState;

					allButtonIconPos.anchoredPosition = new Vector2(-20.0f, allButtonIconPos.anchoredPosition.y);
					boxesButtonIconPos.anchoredPosition = new Vector2(-18.0f, boxesButtonIconPos.anchoredPosition.y);
					categoriesButtonIconPos.anchoredPosition = new Vector2(13.0f, categoriesButtonIconPos.anchoredPosition.y);
					
					break;
				}
			}
		}
		
		void Update()
		{
			if (FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
			{
				// Hints are pushed every frame while this panel owns the active layer. They list
				// submit, cancel, inventory, tab switching and paging inputs.
				FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Notepadstore, new Hint("common.hint.select", "UISubmit"), new Hint("common.hint.close", "UICancel"), new Hint("common.hint.inventory", "UISubmitSecondary"), new Hint("common.hint.categories", "UINext"), new Hint("common.hint.boxes", "UIPrev"), new Hint("common.hint.prev_next", "UIPageNext", "UIPagePrev"));

				// If the focused object is not on the active layer, focus is searched again. This
				// pulls controller focus back into the panel in any frame where it has left.
				if (!FocusManager.Instance.GameObjectIsOnActiveLayer(FocusManager.Instance.GetFocusedItem()))
				{
					FocusManager.Instance.FindFocus(this);
				}
			}

			// The right mouse button acts as the menu button. It does so only while this panel's
			// handler is the current menu handler registered with GM.
			if (Input.GetMouseButtonDown(1)) {
				if (GM.Instance.IsCurrentMenuButtonHandler(this.OnMenuButtonDown)) {
					OnMenuButtonDown();
				}
			}
		}

		void OnDisable()
		{
			GM.OnUIEvent -= this.ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler(this.OnMenuButtonDown);
			
			// Clears the install parent and mount point that CreateListItems and SetTitle read, so
			// the next opening does not start with this install target.
			GM.installParent = 0;
			GM.installMountPoint = "";
			
			GM.Instance.Event(GameEventType.UI, "store_close");
		}

		/// <summary>
		/// Rebuilds after the contents change, then clamps the page. totalPages here is the last
		/// valid page index. With 25 items at 10 per page, (25 - 1) / 10 is 2 in integer division,
		/// so a pageIdx of 3 is pulled back to 2 and the list is built again. The count comes from
		/// items as set by the first rebuild.
		/// </summary>
		private void Reload()
		{
			Destroy(container);
			CreateListItems();
			var totalPages = (int) Mathf.Ceil((items.Length - 1) / maxItemPerPage);
			if (pageIdx > totalPages)
			{
				pageIdx = totalPages;
				CreateListItems();
			}
		}

		/// <summary>
		/// Rebuilds the list page from scratch. It replaces the container, adds the list template
		/// (and in Box mode the box action page), fetches and filters every part, then adds one row
		/// per part on the current page. Afterwards it refreshes the paging controls and focus.
		/// items ends up as the filtered, sorted array that IsNextPage and Reload count.
		/// </summary>
		private void CreateListItems()
		{
			SetTitle();
			
			Clear();

			// Instantiate new stuff
			container = GM.Instance.CreateUIObject("List", gameObject);
			Instantiate(listPageTemplate).transform.SetParent(container.transform, false);
			// Box action buttons are found by child name. The trash box offers empty instead of
			// sell, and neither the trash box nor the favorite box shows delete.
			if (mode == Mode.Box)
			{
				var boxPage = Instantiate(boxPageTemplate);
				boxPage.transform.SetParent(container.transform, false);
				
				foreach (Transform child in boxPage.transform)
				{
					if (child.name == "Sell_box")
					{
						child.gameObject.SetActive(currentBox != trashBox);
					}
					else if (child.name == "Empty_box")
					{
						child.gameObject.SetActive(currentBox == trashBox);
					}
					else if (child.name == "Delete_box")
					{
						var isVisible = currentBox != trashBox && currentBox != favoriteBox;

						child.gameObject.SetActive(isVisible);
					}
				}
			}

			// Rows stack downward from the first row's anchored position. Each row moves down by
			// the height of the row before it.
			var pos = firstRow.anchoredPosition;

			// Storage items
			items = null;
			// items was cleared just above, so with no subscriber the block below is skipped
			// instead of reusing the previous array.
			if (onGetItems != null)
			{
				items = onGetItems(VComponent.All);
			}
			
			if (items != null)
			{
				// ApplyFilter reads items, which at this point is still the unfiltered array just
				// fetched.
				List<VComp> filteredItems = ApplyFilter();
				var sortedOccupyItems = new List<VComp>();
				var sortedNotOccupyItems = new List<VComp>();
				
				// Holds the reason each incompatible part failed, keyed by the part. Only parts
				// placed in the incompatible group get an entry, so the lookup below finds a value
				// for those parts alone.
				var compatibilityDictionary = new Dictionary<VComp, JALVIVIK.Vehicle.Compatibility>();
				foreach (var item in filteredItems)
				{
					if (item.parentSerial != 0)
					{
						continue; // Is already installed, avoid it
					}

					// During an install, a part is kept only when its mount point is a prefix of
					// the target mount point. For example, "Engine" matches "EngineMount". An
					// empty part mount point matches any target. Parts that fail the prefix test
					// are dropped entirely, not listed as incompatible.
					if (GM.Installing)
					{
						if (GM.installMountPoint.StartsWith(item.MountPoint))
						{
							// Checks compatibility against the part whose serial is
							// GM.installParent.
							var compatibility = item.CheckCompatibility(VFactory.Instance.GetPart(GM.installParent));
							if (compatibility == JALVIVIK.Vehicle.Compatibility.Compatible)
							{
								sortedOccupyItems.Add(item);
							}
							else
							{
								sortedNotOccupyItems.Add(item);
								compatibilityDictionary.Add(item, compatibility);
							}
						}
					}
					else
					{
						// Outside an install, every loose part counts as compatible and gets the
						// normal row template.
						sortedOccupyItems.Add(item);
					}
				}
				
				// Each group is sorted on its own, so compatible parts always come first. offSet
				// marks where the incompatible parts begin: with 4 compatible and 3 incompatible
				// parts, indices 0 to 3 use partsItemTemplate and 4 to 6 use
				// incompatiblePartsTemplate.
				sortedNotOccupyItems.Sort(new ItemComparer());
				sortedOccupyItems.Sort(new ItemComparer());
				
				var offSet = sortedOccupyItems.Count;
				sortedOccupyItems.AddRange(sortedNotOccupyItems);
				
				items = sortedOccupyItems.ToArray();

				// With 23 items and 10 per page, page 2 starts at index 20 and shows 23 - 20 = 3
				// rows, while pages 0 and 1 show 10. A start past the end gives a negative count,
				// so the loop does not run.
				var firstIndex = pageIdx * maxItemPerPage;
				var itemsToShow = (items.Length - firstIndex) > maxItemPerPage ? maxItemPerPage : (items.Length - firstIndex);
				for (var i = firstIndex; i < firstIndex + itemsToShow; i++)
				{
					var item = items[i];

					GameObject itemGo = i <= offSet - 1 ? Instantiate(partsItemTemplate) : Instantiate(incompatiblePartsTemplate);
					// The row's name is the part serial, which OnClick turns back into a number
					// with int.Parse, so the name must stay numeric.
					itemGo.name = item.serial.ToString();
					itemGo.SetActive(true);
					itemGo.transform.SetParent(container.transform, false);
					var button = itemGo.GetComponent<Button>();
					RectTransform rtrans = button.GetComponent<RectTransform>();
					rtrans.anchoredPosition = pos;

					// ===================
					// Set item display
					// ===================
					string brandName = GM.Instance.GetVCompData("brand", item);
					// A brand with a known logo loads a sprite from Resources under logoPath. An
					// unknown brand, or a sprite that fails to load, leaves brandIcon null, and
					// the row then shows the brand name as text instead.
					string logoName = GetBrandIcon(brandName);
					        
					Sprite brandIcon = null;
					if (logoName != null)
					{
						brandIcon = Resources.Load<Sprite>(logoPath + logoName);
					}
			        
					Text[] texts = button.GetComponentsInChildren<Text>();
					foreach (var text in texts)
					{
						if (text.name == "NameValue")
						{
							text.text = GM.Instance.GetVCompData("name", item);
							// Only rim rows show the tire icon, so the rim name text moves 15
							// units right and loses 15 units of width. Each row is a fresh
							// instance, so the shift is applied once per row.
							if (item.Id == VComponent.Rim)
							{
								// Increase area and move as equal as possible for tires text
								var pos1 = text.rectTransform.anchoredPosition;
								var sizeDelta = text.rectTransform.sizeDelta;
								pos1.x += 15.0f;
								sizeDelta.x -= 15.0f;
								
								text.rectTransform.anchoredPosition = pos1;
								text.rectTransform.sizeDelta = sizeDelta;
							}
						}
						else if (text.name == "StatusValue")
						{
							string status = GM.Instance.GetVCompData("status", item);
							// An empty status string is shown as the literal "empty".
							text.text = status.Length == 0 ? "empty" : status;
						}
						else if (text.name == "IdValue")
						{
							text.text = GM.Instance.GetVCompData("id_title", item);
						}
						else if (text.name == "BrandValue")
						{
							if (brandIcon == null)
							{
								text.text = brandName;
								text.enabled = true;
							}
							else
							{
								// Hide title brand if we have been able to retrieve the image
								text.enabled = false;
							}
						}
						else if (text.name == "PriceValue")
						{
							text.text = GM.Instance.GetVCompData("sellprice", item);
						}
						else if (text.name == "IncompatibilityValue")
						{
							// Reads the reason stored when this part was sorted into the
							// incompatible group.
							text.text = GM.Instance.GetCompatibilityResult(compatibilityDictionary[item]);
						}
					}

					Image[] images = button.GetComponentsInChildren<Image>();
					foreach (var image in images)
					{
						if (image.name == "BrandIcon")
						{
							if (brandIcon == null)
							{
								image.enabled = false;
							}
							else
							{
								image.sprite = brandIcon;
								image.SetNativeSize();
								image.enabled = true;
							}
						}
						else if (image.name == "Icon")
						{
							if (item.Id == VComponent.Rim)
							{
								// The tire type picks the icon. A rim without a Tire child gets
								// the no-tire icon, and a type not listed here keeps the
								// template's sprite.
								var tire = item.gameObject.GetComponentInChildren<Tire>();
								if (tire == null)
								{
									image.sprite = noTireIcon;
								} 
								else if (tire.Type == Tire.TireType.offroad)
								{
									image.sprite = offroadTireIcon;
								}
								else if (tire.Type == Tire.TireType.street)
								{
									image.sprite = streetTireIcon;
								}
								else if (tire.Type == Tire.TireType.slick)
								{
									image.sprite = slickTireIcon;
								}
								else if (tire.Type == Tire.TireType.drag)
								{
									image.sprite = dragTireIcon;
								}

								image.enabled = true;
							}
							else
							{
								image.enabled = false;
							}
						}
					}
					
					// Moves the next row down by this row's height.
					pos.y -= rtrans.sizeDelta.y;
				}
				
				UpdatePrevNextButtons();
				
				// Update page number
				if (pageNumber != null)
				{
					// Unlike Reload, this is a true page count: 23 items at 10 per page gives
					// ceil(2.3) = 3. Zero items gives 0, which is shown as 1 so the counter reads
					// 1 of 1.
					var totalPages = (int) Mathf.Ceil((float) items.Length / (float) maxItemPerPage);
					pageNumber.text = (pageIdx + 1).ToString();
					pageCount.text = (totalPages == 0 ? 1 : totalPages).ToString();
				}

				// The old rows were destroyed with the previous container. Focus is moved into the
				// new rows only while this panel owns the active layer.
				if (FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
				{
					FocusManager.Instance.FindFocus(null);
				}
			}
		}

		/// <summary>
		/// A disabled arrow is made non-interactable and dimmed to 30% alpha. An enabled arrow
		/// returns to full white.
		/// </summary>
		void UpdatePrevNextButtons()
		{
			if (IsNextPage())
			{
				nextPageButton.interactable = true;
				nextPageIcon.color = Color.white;
			}
			else
			{
				nextPageButton.interactable = false;
				nextPageIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
			}
			
			if (IsPrevPage())
			{
				prevPageButton.interactable = true;
				prevPageIcon.color = Color.white;
			}
			else
			{
				prevPageButton.interactable = false;
				prevPageIcon.color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
			}
		}

		/// <summary>
		/// Filters items by mode. Parts in the trash box, and parts with no storage box and
		/// condition 0, are left out of List and Category. The trash box view shows only those
		/// parts. Category mode also drops oil parts and keeps only the current category. A named
		/// box keeps exact StorageBox matches only. Both selector modes add nothing, so they return
		/// an empty list.
		/// </summary>
		private List<VComp> ApplyFilter()
		{
			var filteredItems = new List<VComp>();
			if (items != null)
			{
				foreach (var item in items)
				{
					if (mode == Mode.Category)
					{
						// Ignore oil parts, and items which are brand new and not stored in a box
						if (item.Id != VComponent.Oil &&
						    (!string.IsNullOrEmpty(item.StorageBox) || item.GetCondition() != 0) &&
						    item.StorageBox != trashBox &&
						    Shop.GetCategoryForType(item.Id) == currentCategory)
						{
							filteredItems.Add(item);
						}
					}
					else if (mode == Mode.Box)
					{
						// Filter items by box
						if (currentBox == trashBox)
						{
							// Trash box have all parts which are in the trash or brand new
							if (item.StorageBox == trashBox || (string.IsNullOrEmpty(item.StorageBox) && item.GetCondition() == 0))
							{
								filteredItems.Add(item);
							}
						}
						else if (currentBox == item.StorageBox)
						{
							filteredItems.Add(item);
						}
					}
					else if (mode == Mode.List)
					{
						// Remove items from trash box and brand new
						if (!string.IsNullOrEmpty(item.StorageBox) || item.GetCondition() != 0)
						{
							if (item.StorageBox != trashBox)
							{
								filteredItems.Add(item);
							}
						}
					}
				}
			}
			return filteredItems;
		}

		/// <summary>
		/// The three tab actions. The list and box views restart at page 0. The categories page is
		/// always a single page, so ShowCategories leaves pageIdx alone.
		/// </summary>
		public void ShowAll()
		{
			pageIdx = 0;
			mode = Mode.List;
			CreateListItems();
		}

		public void ShowBoxes()
		{
			pageIdx = 0;
			mode = Mode.BoxSelector;
			CreateBoxPage();
		}

		public void ShowCategories()
		{
			mode = Mode.CategorySelector;
			CreateCategoriesPage();
		}

		/// <summary>
		/// Setting container to null lets FindFocus and later rebuilds tell that no page exists
		/// until a new one is built.
		/// </summary>
		void Clear()
		{
			if (container != null)
			{
				Destroy(container);
				container = null;
			}
		}

		/// <summary>
		/// Removes the hints and this panel's focus layer before asking GM to hide the page.
		/// </summary>
		public void HideNotepad()
		{
			FocusManager.Instance.RemoveHints();
			FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
			GM.Instance.HideItemsPage(gameObject);
		}

		/// <summary>
		/// In BoxSelector, a page holds itemsPerRowBox × maxNumberOfLinesBox boxes. With 25 per
		/// page and 30 boxes, page 0 has a next page because 25 &lt; 30, and page 1 does not
		/// because 50 ≥ 30. The category grid never pages. Other modes read items.Length, so items
		/// must already be set.
		/// </summary>
		public bool IsNextPage()
		{
			if (mode == Mode.BoxSelector)
			{
				var boxes = ParkingManager.Instance.GetStorageBoxes("garage");
				return (pageIdx+1) * itemsPerRowBox * maxNumberOfLinesBox < boxes.Count;
			}
			else if (mode == Mode.CategorySelector)
			{
				return false;
			}
			
			return (pageIdx+1) * maxItemPerPage < items.Length;
		}

		/// <summary>
		/// Every mode except CategorySelector uses the same rule: any page after the first has a
		/// previous page.
		/// </summary>
		public bool IsPrevPage()
		{
			if (mode == Mode.BoxSelector)
			{
				return pageIdx - 1 >= 0;
			}
			else if (mode == Mode.CategorySelector)
			{
				return false;
			}
			
			return (pageIdx - 1) >= 0;
		}

		/// <summary>
		/// Does nothing until items has been set by a list build, in every mode. A move to another
		/// page rebuilds the box grid or the list to match the mode.
		/// </summary>
		public void OnNextPage()
		{
			if (items == null)
			{
				return;
			}
			
			if (IsNextPage())
			{
				pageIdx++;
				if (mode == Mode.BoxSelector)
				{
					CreateBoxPage();
				}
				else
				{
					CreateListItems();
				}
			}
		}

		public void OnPrevPage()
		{
			if (items == null)
			{
				return;
			}
			
			if (IsPrevPage())
			{
				pageIdx--;
				if (mode == Mode.BoxSelector)
				{
					CreateBoxPage();
				}
				else
				{
					CreateListItems();
				}
			}
		}

		/// <summary>
		/// The button's name is the part serial written in CreateListItems.
		/// </summary>
		public void OnClick(Button button)
		{
			var serial = int.Parse(button.name);
			
			FocusManager.Instance.RemoveHints();
			GM.Instance.ShowItem(serial);
		}

		void ProcessUIEvent(string eventName, string data)
		{
			switch (eventName)
			{
				// Only switches mode and page here. This handler does not rebuild the page.
				case "notepad_from_category_to_list":
				{
					if (mode == Mode.Category)
					{
						mode = Mode.List;
						pageIdx = 0;
					}
					
					break;
				}
				case "notepad_category":
				{
					// data is expected to be a Shop.Category member name, as CreateCategoriesPage
					// writes into each button's ButtonHelper. Enum.Parse throws on any other
					// string.
					currentCategory = (Shop.Category) System.Enum.Parse(typeof(Shop.Category), data);
					mode = Mode.Category;
					pageIdx = 0;
					
					CreateListItems();
					break;
				}
				case "notepad_box":
				{
					// The create entry in the box grid opens a naming panel on top of the current
					// container instead of opening a box. The field starts with localized default
					// text and filters typed characters through ValidateInput.
					if (data == createBox)
					{
						createBoxInstance = Instantiate(createBoxPanel);
						createBoxInstance.transform.SetParent(container.transform, false);

						inputField = createBoxInstance.GetComponentInChildren<InputField>();
						if (inputField != null)
						{
							inputField.text = I18nExtension.i18n("notepad.box.new");
							inputField.ActivateInputField();
							inputField.onValidateInput += delegate(string input, int charIndex, char addedChar)
							{
								return ValidateInput(input, charIndex, addedChar);
							};
						}
					}
					else
					{
						currentBox = data;
						mode = Mode.Box;
						pageIdx = 0;
						
						CreateListItems();
					}
					
					break;
				}
				case "notepad_empty_box":
				{
					// Empty and sell ask GM to act on currentBox, then Reload rebuilds the list
					// and clamps the page to the new item count.
					GM.Instance.Event(GameEventType.UI, "empty_box", currentBox);
					Reload();
					break;
				}
				case "notepad_sell_box":
				{
					GM.Instance.Event(GameEventType.UI, "sell_box", currentBox);
					Reload();
					break;
				}
				case "notepad_delete_box":
				{
					// After the delete request, the view returns to the box grid at page 0.
					GM.Instance.Event(GameEventType.UI, "delete_box", currentBox);
					ShowBoxes();
					break;
				}
				case "notepad_create_box_accept":
				{
					if (inputField != null)
					{
						// The box is created from whatever text is in the field, then the naming
						// panel is removed and the box grid rebuilt.
						Profile.Instance.CreateStorageBox(inputField.text);
					}

					HideCreateBoxPanel();
					ShowBoxes();
					break;
				}
				case "notepad_create_box_cancel":
				{
					HideCreateBoxPanel();
					break;
				}
				// Any change to stored components rebuilds the current list and keeps the page
				// within range.
				case "ComponentChanged":
				case "ComponentRemoved":
				case "ComponentMoved":
				{
					Reload();
					break;
				}
				case "ComponentInstalled":
				{
					HideNotepad();
					break;
				}
			}
		}

		/// <summary>
		/// Unity's overloaded null check treats a destroyed object as null, so once the panel has
		/// been destroyed OnMenuButtonDown falls through to closing the notepad.
		/// </summary>
		private void HideCreateBoxPanel()
		{
			if (createBoxInstance != null)
			{
				Destroy(createBoxInstance);
			}
		}
		
		/// <summary>
		/// The menu button first closes an open naming panel, and closes the notepad itself only
		/// when no naming panel is open.
		/// </summary>
		void OnMenuButtonDown()
		{
			if (createBoxInstance != null)
			{
				HideCreateBoxPanel();
			}
			else
			{
				HideNotepad();
			}
		}

		/// <summary>
		/// Maps a brand name to a sprite name under logoPath. An unlisted brand returns null, which
		/// makes the row show the brand as text.
		/// </summary>
		string GetBrandIcon(string brand)
		{
			switch (brand)
			{
				case "Magura":
					return "ico_carlogos_notepad_magura";
				case "Buthanbang":
					return "ico_carlogos_notepad_buthanbang";
				case "Jingu":
					return "ico_carlogos_notepad_jingu";
				case "Narnoo":
					return "ico_carlogos_notepad_narnoo";
				case "Walea":
					return "ico_carlogos_notepad_walea";
				case "Wanja":
					return "ico_carlogos_notepad_wanja";
				case "Burnu":
					return "ico_carparts_notepad_burnu";
				case "Euroa I":
					return "ico_carparts_notepad_euroa1";
				case "Euroa II":
					return "ico_carparts_notepad_euroa2";
				case "NicoOil":
					return "ico_carparts_notepad_nicooil";
				case "Panania":
					return "ico_carlogos_notepad_panania";
				case "Camira":
					return "ico_carlogos_notepad_camira";
				case "Kanji":
					return "ico_carlogos_notepad_kanji";
			}

			return null;
		}

		/// <summary>
		/// Builds the grid of box buttons for the current page from the garage's storage boxes.
		/// Each button's name and ButtonHelper.data hold the box id, which comes back with the
		/// notepad_box event.
		/// </summary>
		void CreateBoxPage()
		{
			SetTitle();
			
			List<string> boxes = ParkingManager.Instance.GetStorageBoxes("garage");
			// IndexOf with RemoveAt removes only the first entry equal to noBox.
			var noBoxIndex = boxes.IndexOf(noBox);
			if (noBoxIndex != -1)
			{
				boxes.RemoveAt(noBoxIndex);
			}
			
			Clear();

			// Stretches the container to its parent: anchors span 0 to 1 and sizeDelta is zero.
			container = GM.Instance.CreateUIObject("Categories", gameObject);
			var containerRect = container.GetComponent<RectTransform>();
			if (containerRect != null)
			{
				containerRect.anchorMin = new Vector2(0.0f, 0.0f);
				containerRect.anchorMax = new Vector2(1.0f, 1.0f);
				containerRect.sizeDelta = new Vector2(0.0f, 0.0f);
			}

			pageNumber.text = (pageIdx + 1).ToString();
			// With 12 boxes and 5 × 5 per page, ceil(12 / 25) = 1 page. No boxes gives 0, which is
			// shown as 1.
			int totalPages = (int) Mathf.Ceil((float) boxes.Count / (float) (itemsPerRowBox * maxNumberOfLinesBox));
			pageCount.text = (totalPages == 0 ? 1 : totalPages).ToString();
			UpdatePrevNextButtons();
			
			if (boxes == null)
			{
				pageIdx = 0;
				return;
			}

			// The grid is laid out from a fixed top-left origin inside the container.
			Vector2 pos = new Vector2(-380.0f, 325.0f);
			int count = 0;
			int col = 0;
			// Page 1 with 25 per page covers indices 25 up to the lesser of 50 and the box count.
			var start = pageIdx * itemsPerRowBox * maxNumberOfLinesBox;
			var boxesPageLimit = start + itemsPerRowBox * maxNumberOfLinesBox;
			if (boxesPageLimit > boxes.Count)
			{
				boxesPageLimit = boxes.Count;
			}
			for (int i = start; i < boxesPageLimit; i++)
			{
				var box = boxes[i];

				GameObject buttonGo;
				// The create entry gets its own button prefab. It still goes through the same
				// layout and data path.
				if (box == createBox)
				{
					buttonGo = Instantiate(createBoxButton.gameObject);
				}
				else
				{
					buttonGo = Instantiate(boxButton.gameObject);
				}
				
				buttonGo.name = box;
				buttonGo.transform.SetParent(container.transform, false);
				buttonGo.SetActive(true);
				RectTransform rtrans = buttonGo.GetComponent<RectTransform>();
				rtrans.anchoredPosition = pos;

				foreach (Text text in buttonGo.GetComponentsInChildren<Text>())
				{
					if (text.name == "Text_Title")
					{
						// Ids starting with "box." are localized under "notepad.<id>". Ids
						// starting with "customBox." use the title stored in the profile. Any
						// other id is shown as it is.
						if (box.StartsWith("box."))
						{
							text.text = I18nExtension.i18n(string.Format("notepad.{0}", box));
						}
						else if (box.StartsWith("customBox."))
						{
							text.text = Profile.Instance.GetCustomBoxTitle(box);
						}
						else
						{
							text.text = box;
						}
					}
				}

				var helper = buttonGo.GetComponentInChildren<ButtonHelper>();
				if (helper != null)
				{
					helper.data = box;
				}

				pos.x += rtrans.sizeDelta.x;

				// After every itemsPerRowBox buttons, x returns to the row start and y drops by
				// one button height. With 5 per row, the sixth button sits at the origin x one row
				// lower. The row limit stops the loop at the same point as the page limit.
				if (++count == itemsPerRowBox)
				{
					pos.x -= rtrans.sizeDelta.x * itemsPerRowBox;
					pos.y -= rtrans.sizeDelta.y;
					count = 0;
					if (++col == maxNumberOfLinesBox)
					{
						break;
					}
				}
			}
			
			FocusManager.Instance.FindFocus(null);
		}

		/// <summary>
		/// Builds one fixed page of category buttons, five per row, in enum order, skipping Wheel
		/// and None. Each button is named after the enum member, and that name is stored in its
		/// data for notepad_category to parse back.
		/// </summary>
		void CreateCategoriesPage()
		{
			SetTitle();
			pageNumber.text = "1";
			pageCount.text = "1";
			
			var maxItemsPerRow = 5;
			
			Clear();

			container = GM.Instance.CreateUIObject("Categories", gameObject);
			Instantiate(categoriesPageTemplate).transform.SetParent(container.transform, false);

			Vector2 pos = new Vector2(-380.0f, 325.0f);
			int count = 0;

			foreach (Shop.Category category in Enum.GetValues(typeof(Shop.Category)))
			{
				if (category == Shop.Category.Wheel || category == Shop.Category.None)
				{
					continue;
				}
				
				var categoryName = category.ToString();
				
				GameObject buttonGo = Instantiate(categoryButton.gameObject);
				buttonGo.name = categoryName;
				buttonGo.transform.SetParent(container.transform, false);
				buttonGo.SetActive(true);
				RectTransform rtrans = buttonGo.GetComponent<RectTransform>();
				rtrans.anchoredPosition = pos;

				foreach (Image image in buttonGo.GetComponentsInChildren<Image>())
				{
					if (image.name == "Icon_Category")
					{
						UpdateCategoryImage(image, category);
					}
				}

				foreach (Text text in buttonGo.GetComponentsInChildren<Text>())
				{
					if (text.name == "Text_CategoryTitle")
					{
						text.text = I18nExtension.i18n(string.Format("vcomp.category.{0}", category.ToString()));
					}
				}

				var helper = buttonGo.GetComponentInChildren<ButtonHelper>();
				if (helper != null)
				{
					helper.data = categoryName;
				}

				pos.x += rtrans.sizeDelta.x;

				if (++count == maxItemsPerRow)
				{
					pos.x -= rtrans.sizeDelta.x * maxItemsPerRow;
					pos.y -= rtrans.sizeDelta.y;
					count = 0;
				}
			}
			
			UpdatePrevNextButtons();
			FocusManager.Instance.FindFocus(null);
		}

		/// <summary>
		/// Booster shows the supercharger sprite. A category not listed here keeps the template's
		/// sprite, which is still resized to native size.
		/// </summary>
		void UpdateCategoryImage(Image image, Shop.Category category)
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
					image.sprite = categoryBody;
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
			}
			
			image.SetNativeSize();
		}

		/// <summary>
		/// The title parameter is the part of the install mount point before "Mount". For example,
		/// "EngineMount" gives "Engine", looked up as "vcomp.id.Engine", and used only if that key
		/// exists. A mount point that starts with "Mount" or lacks it gives no parameter, because
		/// IndexOf returns 0 or -1. During an install, the available-storage title replaces every
		/// mode title.
		/// </summary>
		void SetTitle()
		{
			var mountIndex= GM.installMountPoint.IndexOf("Mount");
			var pieceTitle = mountIndex > 0 ? GM.installMountPoint.Substring(0, mountIndex) : "";

			titleText.param = null;
			if (!string.IsNullOrEmpty(pieceTitle))
			{
				var key = string.Format("vcomp.id.{0}", pieceTitle);
				if (I18n.Instance.ContainsKey(key))
				{
					titleText.param = I18nExtension.i18n(key);
				}
			}
			
			if (GM.Installing)
			{
				titleText.Key = "common.storage.available";
				return;
			}

			switch (mode)
			{
				case Mode.List:
					titleText.Key = "common.storage.inventory";
					break;
				case Mode.BoxSelector:
					titleText.Key = "notepad.notepadstore.boxes";
					break;
				case Mode.CategorySelector:
					titleText.Key = "notepad.notepadstore.categories";
					break;
				case Mode.Box:
					if (currentBox.StartsWith("box."))
					{
						titleText.text = I18nExtension.i18n(string.Format("notepad.{0}", currentBox));
					}
					else if (currentBox.StartsWith("customBox."))
					{
						titleText.text = Profile.Instance.GetCustomBoxTitle(currentBox);
					}
					else
					{
						// Uncategorised box ids are shown raw, with newlines turned into spaces to
						// keep the title on one line.
						titleText.text = currentBox.Replace("\n", " ");
					}
					break;
				case Mode.Category:
					titleText.text = I18nExtension.i18n(string.Format("vcomp.category.{0}", currentCategory.ToString()));
					break;
			}
		}

		/// <summary>
		/// Returning '\0' makes Unity's InputField drop the typed character, so colons and commas
		/// never reach a new box name. Every other character is kept.
		/// </summary>
		private char ValidateInput(string input, int charIndex, char addedChar)
		{
			if (addedChar == ':' || addedChar == ',')
			{
				return '\0';
			}
			else
			{
				return addedChar;
			}
		}

		/// <summary>
		/// Returns DONOTCARE and leaves focus alone while an item info view exists. Otherwise it
		/// focuses the first button in the container, in hierarchy order, whose navigation mode is
		/// not None. It returns FAIL if no such button exists. container must exist when this runs.
		/// </summary>
		public FindFocusResult FindFocus(bool force)
		{
			if (GM.Instance.NotepadItemInfoExists)
			{
				return FindFocusResult.DONOTCARE;
			}
			
			Button[] buttons = container.GetComponentsInChildren<Button>();
			foreach (var button in buttons)
			{
				if (button.navigation.mode != Navigation.Mode.None)
				{
					FocusManager.Instance.SetFocus(button.gameObject);
					return FindFocusResult.SUCCESS;
				}
			}
			return FindFocusResult.FAIL;
		}

		public void EnableInteraction()
		{
			canvasGroup.interactable = true;
		}
		
		public void DisableInteraction()
		{
			canvasGroup.interactable = false;
		}

		/// <summary>
		/// GetComponentInParent finds the nearest CanvasGroup up from the button. A button under a
		/// nested CanvasGroup therefore counts as not belonging to this panel.
		/// </summary>
		public bool HasButton(Button button)
		{
			CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
			return cg != null && HasCanvasGroup(cg);
		}

		/// <summary>
		/// Same test as HasButton. A null object, or one with no CanvasGroup above it, returns
		/// false.
		/// </summary>
		public bool HasObject(GameObject obj)
		{
			if (obj != null)
			{
				CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
				if (cg != null)
				{
					return HasCanvasGroup(cg);
				}
			}
			
			return false;
		}

		public bool HasCanvasGroup(CanvasGroup cg)
		{
			return canvasGroup == cg;
		}

		public Transform GetTransform()
		{
			return transform;
		}
		
		public delegate VComp[] OnGetItems(VComponent componentId);
		public delegate void OnDeleteItem(VComp comp, bool destroy);
		public delegate void OnUpdateItems();

		/// <summary>
		/// Rows per list page. It must be above zero, since Reload divides item counts by it.
		/// </summary>
		public int maxItemPerPage = 10;
		/// <summary>
		/// Box grid size. The default page holds 5 × 5 = 25 boxes.
		/// </summary>
		public int itemsPerRowBox = 5;
		public int maxNumberOfLinesBox = 5;
		
		// References
		public LocalizedText titleText;
		public Text pageNumber;
		public Text pageCount;
		public Button nextPageButton;
		public Image nextPageIcon;
		public Button prevPageButton;
		public Image prevPageIcon;
		public Text brandText;
		public Image brandIcon;
		
		/// <summary>
		/// Anchored position of the first list row. The rows below it are offset by row height.
		/// </summary>
		public RectTransform firstRow;
		
		public Button allButton;
		public Button boxesButton;
		public Button categoriesButton;
		
		public RectTransform allButtonIconPos;
		public RectTransform boxesButtonIconPos;
		public RectTransform categoriesButtonIconPos;
		
		/// <summary>
		/// Row templates for compatible and incompatible parts, chosen by each part's position
		/// relative to offSet.
		/// </summary>
		public GameObject partsItemTemplate;
		public GameObject incompatiblePartsTemplate;

		public GameObject listPageTemplate;
		public GameObject categoriesPageTemplate;
		public RectTransform categoryButton;

		public GameObject boxPageTemplate;
		public RectTransform boxButton;
		public RectTransform createBoxButton;
		public GameObject createBoxPanel;
		/// <summary>
		/// The live naming panel. It is non-null only while the panel is open.
		/// </summary>
		private GameObject createBoxInstance;
		
		[Header ("Tire icons")]
		public Sprite noTireIcon;
		public Sprite offroadTireIcon;
		public Sprite streetTireIcon;
		public Sprite slickTireIcon;
		public Sprite dragTireIcon;

		[Header ("Sprite references")]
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
		public Sprite categoryBody;
		public Sprite categoryCarburetor;
		public Sprite categoryRim;
		public Sprite categoryTire;
		
		public Sprite selectedTabSprite;
		public Sprite selectedTabSpriteOver;
		public Sprite unselectedTabSprite;
		public Sprite unselectedTabSpriteOver;

		private CanvasGroup canvasGroup;
		
		/// <summary>
		/// Root object of the page currently shown. Every rebuild replaces it, and FindFocus
		/// searches it.
		/// </summary>
		private GameObject container;
		private InputField inputField;

		/// <summary>
		/// After a list build, holds the filtered, sorted parts that paging counts and indexes
		/// into.
		/// </summary>
		private VComp[] items = null;

		private Mode _mode = Mode.List;
		/// <summary>
		/// Zero-based index of the page currently shown.
		/// </summary>
		private int pageIdx = 0;

		private string logoPath = "UI/CarLogos/";

		/// <summary>
		/// The selector modes show grids of boxes or categories. List, Category and Box show
		/// filtered parts.
		/// </summary>
		public enum Mode
		{
			List,
			Category,
			Box,
			CategorySelector,
			BoxSelector
		};

		/// <summary>
		/// Box ids compared with each part's StorageBox and with the garage box list. The trash and
		/// favorite boxes get special handling in filtering and in the box actions.
		/// </summary>
		public const string favoriteBox = "box.favorite";
		public const string trashBox = "box.trash";
		public const string noBox = "";
		public const string createBox = "box.create";

		/// <summary>
		/// Replaced when a box or category is chosen through a UI event. These defaults apply until
		/// then.
		/// </summary>
		private string currentBox = favoriteBox;
		private Shop.Category currentCategory = Shop.Category.Carburetor;
	}
}
