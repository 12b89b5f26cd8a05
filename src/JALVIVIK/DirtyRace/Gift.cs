/*
 * Builds a row of cards for received items, one card per distinct item, each showing a 2D gauge or
 * dashboard graphic or a snapshot of the part's 3D model. SetItems turns "brand/prefab" strings
 * into parts, stores them in the garage, builds cards and then calls FinalizeUI; AddItem builds a
 * card from an existing part. A repeated item raises the count on its card instead of adding a
 * second card. Each frame, Update moves every card through Loading, Render, ReadImage, Animate and
 * Finished, letting only one card at a time use the single preview camera and render texture, and
 * then fades the card in. The panel is also a focus layer whose focus goes to its first usable
 * button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{

public class Gift : MonoBehaviour, IFocusHandler
{
	public LocalizedText title;
	public GameObject	template;
	public Transform	content;
	public RectTransform scrollRect;
	public Camera	previewCamera;
	public Transform previews3dMount;

	/// <summary>
	/// Length in seconds of a card's fade-in. Update clamps the elapsed time to 0..1 before
	/// dividing by this value.
	/// </summary>
	const float animDuration = 1.0f;
	/// <summary>
	/// Side length in pixels of the shared render texture and of each snapshot Texture2D copied
	/// from it.
	/// </summary>
	const int textureSize = 256;

	/// <summary>
	/// Distance between card centres in FinalizeUI, and the width each card adds to the scrolling
	/// content.
	/// </summary>
	const float xOffset = 540;
	/// <summary>
	/// Progress of one card through Update. A card moves at most one state per frame.
	/// </summary>
	enum State
	{
		Loading,
		Render,
		ReadImage,
		Animate,
		Finished
	}
	/// <summary>
	/// Holds the data for one card. This is a struct, so code reads a copy out of cards, changes it
	/// and writes it back by index; a change made only to the copy is lost.
	/// </summary>
	struct GiftCard
	{
		public string item;
		public int count;
		public string brand;
		public string prefab;
		public State state;
		/// <summary>
		/// Time.time when the snapshot finished, which is where the fade starts.
		/// </summary>
		public float startTime;
		public CanvasGroup canvasGroup;
		public RawImage rawImage;
		public GameObject preview3d;
		/// <summary>
		/// Optional "Light" object under the card's "Mask" child, spun every frame.
		/// </summary>
		public RectTransform light;
		/// <summary>
		/// Filled in when the card leaves Loading.
		/// </summary>
		public Text countText;
	}
	/// <summary>
	/// Cards in creation order. Update walks them in this order, so earlier cards get the preview
	/// camera first.
	/// </summary>
	List<GiftCard> cards = new List<GiftCard>();
	
	/// <summary>
	/// This panel's own CanvasGroup, switched by Enable/DisableInteraction and compared in
	/// HasCanvasGroup.
	/// </summary>
	CanvasGroup canvasGroup;

	private void Awake()
	{
		canvasGroup = transform.GetComponent<CanvasGroup>();
		// One 256×256 colour texture with a 16-bit depth buffer becomes the camera's target. Every
		// card's 3D preview renders into this same texture, which is why Update captures cards one
		// at a time. It must exist before SetItems or AddItem, because they assign it to
		// RawImages.
		RenderTexture rt = new RenderTexture(textureSize, textureSize, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB );
		rt.name = "gift";
		previewCamera.targetTexture = rt;
	}

	private void OnEnable()
	{
		// Registers the panel as a focus layer, then asks the focus manager to find focus in it.
		FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
		FocusManager.Instance.FindFocus(this);
	}

	private void OnDisable()
	{
		// Removes the hints that Update keeps showing, before leaving the focus layer.
		FocusManager.Instance.RemoveHints();
		FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
	}

	public void SetTitle( string key )
	{
		title.Key = key;
	}

	/// <summary>
	/// Each item is split at '/', and the first two parts become brand and prefab; for example,
	/// "a/b" gives brand "a" and prefab "b". If there is no "garage" parking house, the method
	/// returns before touching cards, and FinalizeUI does not run.
	/// </summary>
	public void SetItems(string[] items, Transform storage)
	{
		ParkingHouse garage = ParkingManager.Instance.GetParkingHouse("garage");
		if (garage == null)
			return;
		foreach ( string item in items )
		{
			bool foundItem = false;
			// Cards are matched on the full item string, and a match only raises count.
			for (int c = 0; c < cards.Count;c++ )
			{
				if ( cards[c].item == item )
				{
					GiftCard card = cards[c];
					card.count++;
					cards[c] = card;
					foundItem = true;
				}
			}
			string[] splitItem = item.Split('/');
			string brand = splitItem[0];
			string prefab = splitItem[1];
			// A part is created for every item, repeats included, because each one is stored in
			// the garage below; only a new item also gets a card.
			Vehicle.VComp vcomp = Vehicle.VFactory.Instance.CreatePart("VComp", prefab, brand );
			if (foundItem == false)
			{
				GiftCard card = new GiftCard();
				card.item = item;
                card.count = 1;
				card.state = State.Loading;
				card.startTime = 0;
				card.brand = brand;
				card.prefab = prefab;
                GameObject go = Instantiate(template);
                if (go != null)
                {
                    // The position and scale after this parenting are overwritten by FinalizeUI,
                    // which sets anchoredPosition and localScale.
                    go.transform.SetParent(content);
                    CanvasGroup cg = go.GetComponent<CanvasGroup>();
                    if (cg != null)
                    {
                        card.canvasGroup = cg;
                        // The card starts invisible; Update raises the alpha from 0 to 1 after the
                        // snapshot is taken.
                        cg.alpha = 0;
                    }
                    // Only direct children of the card copy are visited, and each is handled by
                    // name: Previews2d, Image, ItemName, Count and Mask. Other children are left
                    // alone.
                    foreach ( Transform ch in go.transform )
                    {
                        if ( ch.name == "Previews2d" )
                        {
                            // Includes the Previews2d object itself plus its child RectTransforms;
                            // the mounts are picked out of these by name.
                            RectTransform[] mounts = ch.gameObject.GetComponentsInChildren<RectTransform>();
                            if (vcomp.Id == Vehicle.VComponent.Dashboard)
                            {
                                Vehicle.Dashboard dashPart = (Vehicle.Dashboard)vcomp;
                                if (dashPart.gfx2d != null)
                                {
                                    foreach (RectTransform rt in mounts)
                                    {
                                        if (rt.name == "DashMount")
                                        {
                                            GameObject clone = Instantiate(dashPart.gfx2d.gameObject);
                                            clone.transform.SetParent(rt.transform, false);
                                            var ch2 = clone.GetComponent<RectTransform>();
                                            if (ch2 != null)
                                            {
                                                // Fits the graphic into 400 units on its longer side
                                                // without enlarging it. An 800×500 graphic gets
                                                // 400/800 = 0.5, while a 300×200 graphic gets 1.33,
                                                // which is capped to 1.
                                                float scale = 400f / Mathf.Max(ch2.sizeDelta.x, ch2.sizeDelta.y);
                                                if (scale > 1)
                                                    scale = 1.0f;
                                                ch2.localScale = new Vector2(scale, scale);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (vcomp.Id == Vehicle.VComponent.RpmGauge
                                    || vcomp.Id == Vehicle.VComponent.Speedometer
                                    || vcomp.Id == Vehicle.VComponent.WaterTempGauge
                                    || vcomp.Id == Vehicle.VComponent.OilTempGauge
                                    || vcomp.Id == Vehicle.VComponent.FuelLevelGauge
                                    || vcomp.Id == Vehicle.VComponent.BatteryChargeGauge
                                    || vcomp.Id == Vehicle.VComponent.BatteryLevelGauge
                                    || vcomp.Id == Vehicle.VComponent.ClockGauge
                                    || vcomp.Id == Vehicle.VComponent.BoostGauge
                                    || vcomp.Id == Vehicle.VComponent.TireTempGauge
                                )
                            {
                                // Gauges take the same path as dashboards, but use the
                                // "GaugeMount" mount and the part's Instrument graphic.
                                Vehicle.Instrument instrumentPart = (Vehicle.Instrument)vcomp;
                                if (instrumentPart.gfx2d != null)
                                {
                                    foreach (RectTransform rt in mounts)
                                    {
                                        if (rt.name == "GaugeMount")
                                        {
                                            GameObject clone = Instantiate(instrumentPart.gfx2d.gameObject);
                                            clone.transform.SetParent(rt.transform, false);
                                            var ch2 = clone.GetComponent<RectTransform>();
                                            if (ch2 != null)
                                            {
                                                float scale = 400f / Mathf.Max(ch2.sizeDelta.x, ch2.sizeDelta.y);
                                                if (scale > 1)
                                                    scale = 1.0f;
                                                ch2.localScale = new Vector2(scale, scale);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if ( ch.name == "Image" )
                        {
                            RawImage ri = ch.gameObject.GetComponent<RawImage>();
                            if ( ri != null)
                            {
                                if (vcomp.Id == Vehicle.VComponent.Dashboard)
                                {
                                    // Dashboards and gauges show the 2D copy instead, so the
                                    // snapshot image is hidden.
                                    ch.gameObject.SetActive(false);
                                }
                                else if (vcomp.Id == Vehicle.VComponent.RpmGauge
                                    || vcomp.Id == Vehicle.VComponent.Speedometer
                                    || vcomp.Id == Vehicle.VComponent.WaterTempGauge
                                    || vcomp.Id == Vehicle.VComponent.OilTempGauge
                                    || vcomp.Id == Vehicle.VComponent.FuelLevelGauge
                                    || vcomp.Id == Vehicle.VComponent.BatteryChargeGauge
                                    || vcomp.Id == Vehicle.VComponent.BatteryLevelGauge
                                    || vcomp.Id == Vehicle.VComponent.ClockGauge
                                    || vcomp.Id == Vehicle.VComponent.BoostGauge
                                    || vcomp.Id == Vehicle.VComponent.TireTempGauge
                                    )
                                {
                                    ch.gameObject.SetActive(false);
                                }
                                else
                                {
                                    if (vcomp is Vehicle.VCompPaintable)
                                        ((Vehicle.VCompPaintable)vcomp).InitPaintMaterial();
                                    Transform gfx3d = Vehicle.VFactory.FindChild(vcomp.transform, "3D");
                                    if (gfx3d != null)
                                    {
                                        // The clone goes under previews3dMount instead of the
                                        // part's own model. The part can then be stored or
                                        // destroyed later without affecting the preview.
                                        GameObject gfx3dclone = Instantiate(gfx3d.gameObject);
                                        gfx3dclone.transform.SetParent(previews3dMount, false);
                                        // Layers are set per object, so the clone's children need
                                        // the layer as well as its root.
                                        SetLayerRecursively(gfx3dclone.gameObject, LayerMask.NameToLayer("Newspaper"));

                                        // If the part has a "PhotoTransform" child, its local pose
                                        // becomes the clone's pose under the mount; otherwise the
                                        // clone keeps the local pose it got from SetParent(...,
                                        // false).
                                        Transform photoPoint = Vehicle.VFactory.FindChild(vcomp.transform, "PhotoTransform");
                                        if (photoPoint != null)
                                        {
                                            gfx3dclone.transform.localPosition = photoPoint.localPosition;
                                            gfx3dclone.transform.localRotation = photoPoint.localRotation;
                                            gfx3dclone.transform.localScale = photoPoint.localScale;
                                        }

                                        gfx3dclone.SetActive(true);
                                        vcomp.SetPhotoPose(gfx3d);
                                        // Until its snapshot is taken, the card shows the live
                                        // shared texture; Update replaces this with a copy in
                                        // ReadImage.
                                        ri.texture = previewCamera.targetTexture;
                                        card.preview3d = gfx3dclone;
                                    }
                                    card.rawImage = ri;
                                    // The clone is hidden until Update's Loading step turns it on,
                                    // so only the card being captured has an active clone under
                                    // the mount.
                                    if (card.preview3d != null)
                                        card.preview3d.SetActive(false);
                                }
                            }
                        }
                        else if (ch.name == "ItemName")
                        {
                            ch.gameObject.GetComponent<LocalizedText>().text = GM.Instance.GetVCompData("name", vcomp);
                        }
                        else if (ch.name == "Count")
                        {
                            LocalizedText text = ch.gameObject.GetComponent<LocalizedText>();
							// Kept so that Update can fill it in once, when the card leaves
							// Loading. A count raised after that is not shown.
							card.countText = text;
                        }
                        else if ( ch.name == "Mask" )
                        {
                            // Looked up only one level below Mask.
                            Transform t = ch.Find("Light");
                            if ( t != null )
                                card.light = t.gameObject.GetComponent<RectTransform>();
                        }
                    }
                    cards.Add(card);
                }
            }

			// Add item to game, stored in 'storage' or temporary
			garage.AddItemToStore(storage, vcomp);
			// Without storage, the created part is destroyed right after it is stored. The card
			// keeps only its 3D clone and the copied 2D graphics.
			if (storage == null)
			{
				Destroy(vcomp.gameObject);
			}
		}
        // Runs once, after all items have been processed.
        FinalizeUI();
    }

	/// <summary>
	/// Builds a card the same way SetItems does, but for one existing part, keyed by vcomp.name. It
	/// therefore merges with a SetItems card only when that name equals the "brand/prefab" string.
	/// It neither stores nor destroys the part, and it does not lay out cards; they are positioned
	/// only when FinalizeUI runs.
	/// </summary>
	public void AddItem( Vehicle.VComp vcomp )
	{
		bool foundItem = false;
		for (int c = 0; c < cards.Count; c++)
		{
			if (cards[c].item == vcomp.name)
			{
				GiftCard card = cards[c];
				card.count++;
				cards[c] = card;
				foundItem = true;
			}
		}
		if ( foundItem == false )
		{
			GiftCard card = new GiftCard();
			card.item = vcomp.name;
			card.count = 1;
			card.state = State.Loading;
			card.startTime = 0;
			// The brand is taken from the part itself rather than from a split string.
			card.brand = vcomp.Brand.ToString();
			card.prefab = vcomp.name;
			GameObject go = Instantiate(template);
			if (go != null)
			{
				go.transform.SetParent(content);
				CanvasGroup cg = go.GetComponent<CanvasGroup>();
				if (cg != null)
				{
					card.canvasGroup = cg;
					cg.alpha = 0;
				}
				foreach (Transform ch in go.transform)
				{
					if (ch.name == "Previews2d")
					{
						RectTransform[] mounts = ch.gameObject.GetComponentsInChildren<RectTransform>();
						if (vcomp.Id == Vehicle.VComponent.Dashboard)
						{
							Vehicle.Dashboard dashPart = (Vehicle.Dashboard)vcomp;
							if (dashPart.gfx2d != null)
							{
								foreach (RectTransform rt in mounts)
								{
									if (rt.name == "DashMount")
									{
										GameObject clone = Instantiate(dashPart.gfx2d.gameObject);
										clone.transform.SetParent(rt.transform, false);
										var ch2 = clone.GetComponent<RectTransform>();
										if (ch2 != null)
										{
											// Same fit as in SetItems: the graphic is shrunk to at
											// most 400 units on its longer side and never
											// enlarged.
											float scale = 400f / Mathf.Max(ch2.sizeDelta.x, ch2.sizeDelta.y);
											if (scale > 1)
												scale = 1.0f;
											ch2.localScale = new Vector2(scale, scale);
										}
									}
								}
							}
						}
						else if (vcomp.Id == Vehicle.VComponent.RpmGauge
								|| vcomp.Id == Vehicle.VComponent.Speedometer
								|| vcomp.Id == Vehicle.VComponent.WaterTempGauge
								|| vcomp.Id == Vehicle.VComponent.OilTempGauge
								|| vcomp.Id == Vehicle.VComponent.FuelLevelGauge
								|| vcomp.Id == Vehicle.VComponent.BatteryChargeGauge
								|| vcomp.Id == Vehicle.VComponent.BatteryLevelGauge
								|| vcomp.Id == Vehicle.VComponent.ClockGauge
								|| vcomp.Id == Vehicle.VComponent.BoostGauge
								|| vcomp.Id == Vehicle.VComponent.TireTempGauge
							)
						{
							Vehicle.Instrument instrumentPart = (Vehicle.Instrument)vcomp;
							if (instrumentPart.gfx2d != null)
							{
								foreach (RectTransform rt in mounts)
								{
									if (rt.name == "GaugeMount")
									{
										GameObject clone = Instantiate(instrumentPart.gfx2d.gameObject);
										clone.transform.SetParent(rt.transform, false);
										var ch2 = clone.GetComponent<RectTransform>();
										if (ch2 != null)
										{
											float scale = 400f / Mathf.Max(ch2.sizeDelta.x, ch2.sizeDelta.y);
											if (scale > 1)
												scale = 1.0f;
											ch2.localScale = new Vector2(scale, scale);
										}
									}
								}
							}
						}
					}
					else if (ch.name == "Image")
					{
						RawImage ri = ch.gameObject.GetComponent<RawImage>();
						if (ri != null)
						{
							if (vcomp.Id == Vehicle.VComponent.Dashboard)
							{
								ch.gameObject.SetActive(false);
							}
							else if (vcomp.Id == Vehicle.VComponent.RpmGauge
								|| vcomp.Id == Vehicle.VComponent.Speedometer
								|| vcomp.Id == Vehicle.VComponent.WaterTempGauge
								|| vcomp.Id == Vehicle.VComponent.OilTempGauge
								|| vcomp.Id == Vehicle.VComponent.FuelLevelGauge
								|| vcomp.Id == Vehicle.VComponent.BatteryChargeGauge
								|| vcomp.Id == Vehicle.VComponent.BatteryLevelGauge
								|| vcomp.Id == Vehicle.VComponent.ClockGauge
								|| vcomp.Id == Vehicle.VComponent.BoostGauge
								|| vcomp.Id == Vehicle.VComponent.TireTempGauge
								)
							{
								ch.gameObject.SetActive(false);
							}
							else
							{
								if (vcomp is Vehicle.VCompPaintable)
									((Vehicle.VCompPaintable)vcomp).InitPaintMaterial();
								Transform gfx3d = Vehicle.VFactory.FindChild(vcomp.transform, "3D");
								if (gfx3d != null)
								{
									// The part's own "3D" child stays in place, and only the clone
									// is shown and captured.
									GameObject gfx3dclone = Instantiate(gfx3d.gameObject);
									gfx3dclone.transform.SetParent(previews3dMount, false);
									SetLayerRecursively(gfx3dclone.gameObject, LayerMask.NameToLayer("Newspaper"));

									Transform photoPoint = Vehicle.VFactory.FindChild(vcomp.transform, "PhotoTransform");
									if (photoPoint != null)
									{
										gfx3dclone.transform.localPosition = photoPoint.localPosition;
										gfx3dclone.transform.localRotation = photoPoint.localRotation;
										gfx3dclone.transform.localScale = photoPoint.localScale;
									}

									gfx3dclone.SetActive(true);
									vcomp.SetPhotoPose(gfx3d);
									ri.texture = previewCamera.targetTexture;
									card.preview3d = gfx3dclone;
								}
								card.rawImage = ri;
								if (card.preview3d != null)
									card.preview3d.SetActive(false);
							}
						}
					}
					else if (ch.name == "ItemName")
					{
						ch.gameObject.GetComponent<LocalizedText>().text = GM.Instance.GetVCompData("name", vcomp);
					}
					else if (ch.name == "Count")
					{
						LocalizedText text = ch.gameObject.GetComponent<LocalizedText>();
						card.countText = text;
					}
					else if (ch.name == "Mask")
					{
						Transform t = ch.Find("Light");
						if (t != null)
							card.light = t.gameObject.GetComponent<RectTransform>();
					}
				}
				cards.Add(card);
			}
		}
	}

	/// <summary>
	/// Places the cards 540 apart, centred on 0. For n &gt; 1 cards, the first x is 270 − n·270, so
	/// 3 cards sit at −540, 0 and 540, and 2 cards at −270 and 270; a single card stays at 0. Each
	/// card is also reset to scale 1.
	/// </summary>
	public void FinalizeUI()
    {
        // center
        if (content != null)
        {
            float xpos = 0;
			if ( cards.Count > 1 )
            	xpos = 270 - cards.Count * xOffset / 2;
			foreach (GiftCard ch in cards)
            {
                // A card's root is reached through its canvasGroup, so every card needs a
                // CanvasGroup on the template root.
                RectTransform rt = ch.canvasGroup.gameObject.GetComponent<RectTransform>();
                if (rt != null)
                {
                    rt.anchoredPosition = new Vector2(xpos, 0);
                    xpos += xOffset;
                    rt.localScale = Vector3.one;
                }
            }

            RectTransform parent = content.gameObject.GetComponent<RectTransform>();
            if (parent != null)
            {
				// After the loop, xpos is 270 + 270n (540 for one card), so |2·xpos| − 540 = 540n.
				// For example, 3 cards give a content width of 1620.
				float gw = Mathf.Abs(xpos * 2) - xOffset;
				parent.sizeDelta = new Vector2(Mathf.Abs(xpos * 2) - xOffset, parent.sizeDelta.y);
                // Up to 4 cards (2160), the scroll viewport shrinks to the content width; from 5
                // cards (2700) on, the viewport keeps its size and the content is wider than it.
                if (gw < 2460) // do not scroll if ui fits on screen
                    scrollRect.sizeDelta = new Vector2(gw, scrollRect.sizeDelta.y);
            }
        }
    }

	/// <summary>
	/// startAnim holds back later Loading cards while an earlier card is starting, rendering or
	/// being read, because all cards share one render texture. With cards A and B: frame 1 moves A
	/// to Render, frame 2 to ReadImage, and frame 3 takes its snapshot. Fading does not block, so
	/// frame 4 starts B.
	/// </summary>
	private void Update()
	{
		bool startAnim = false;
		for (int c = 0; c < cards.Count;c++ )
		{
			GiftCard card = cards[c];
			if ( card.state == State.Loading )
			{
				if (startAnim == false)
				{
					// This is the only place where a clone is switched back on.
					if (card.preview3d != null)
					{
						card.preview3d.SetActive(true);
					}
					card.state = State.Render;
					startAnim = true;
					// A count of 3 shows "3x", and a count of 1 shows nothing.
					if (card.count > 1)
					{
						card.countText.text = string.Format("{0}x", card.count.ToString());
					}
					else
					{
						card.countText.text = "";
					}
				}
			}
			else if ( card.state == State.Render )
			{
				// Waits a frame so the camera has drawn the newly activated clone before its
				// pixels are read.
				startAnim = true;
				card.state = State.ReadImage;
			}
			else if (card.state == State.ReadImage)
			{
				startAnim = true;
				// ReadPixels copies from RenderTexture.active, so the shared target must be made
				// active first.
				RenderTexture.active = previewCamera.targetTexture;
				// Each card gets its own Texture2D, which frees the shared render texture for the
				// next card.
				Texture2D texture = new Texture2D(textureSize, textureSize, TextureFormat.ARGB32, false);
				texture.ReadPixels(new Rect(0, 0, 256, 256), 0, 0);
				texture.name = "preview";
				texture.wrapMode = TextureWrapMode.Clamp;
				// Apply uploads the copied pixels so that the RawImage can display them.
				texture.Apply();
				// Cards without a clone (dashboards, gauges, or parts lacking a "3D" child) still
				// pass through this step, but their image keeps its current texture.
				if (card.preview3d != null)
				{
					card.rawImage.texture = texture;
				}
                card.startTime = Time.time;
                card.state = State.Animate;
				// Destroying the clone after capture leaves the mount empty for the next card's
				// render.
				Destroy(card.preview3d);
                card.prefab = null;
			}
			else if (card.state == State.Animate)
			{
                // Example: 0.4 s after startTime the alpha is 0.4. From 1 s on the value is
                // exactly 1, and the card becomes Finished.
                float fade = Mathf.Clamp01(Time.time - card.startTime) / animDuration;
                if (fade == 1)
                    card.state = State.Finished;
                if (card.canvasGroup != null)
                    card.canvasGroup.alpha = fade;
			}
			// Spins the light 5 degrees per second around z, in every state including Finished.
			if (card.light != null)
				card.light.localRotation = card.light.localRotation * Quaternion.Euler(Vector3.forward * 5 * Time.deltaTime);

			// Writes the changed struct copy back into the list.
			cards[c] = card;
		}
		// Shows the Submit hint again every frame while this panel is the active focus layer.
		if (FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
        {
            FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Submit);
        }
    }

	void SetLayerRecursively(GameObject obj, int newLayer)
	{
		obj.layer = newLayer;
		foreach (Transform child in obj.transform)
		{
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}

	/// <summary>
	/// Focuses the first Button in GetComponentsInChildren order that is both interactable and
	/// active in the hierarchy. Returns FAIL when there is none. The force flag is not used.
	/// </summary>
	public FindFocusResult FindFocus(bool force)
	{
		Button[] buttons = transform.GetComponentsInChildren<Button>();
		foreach (Button button in buttons)
		{
			if (button.interactable && button.gameObject.activeInHierarchy)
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
	/// The nearest CanvasGroup on the button or its parents must be this panel's own. A button
	/// under another CanvasGroup, such as a card's, resolves to that group and returns false.
	/// </summary>
	public bool HasButton(Button button)
	{
		CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
		return cg != null && HasCanvasGroup(cg);
	}

	public bool HasObject(GameObject obj)
	{
		// Follows the same rule as HasButton, for any object.
		CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
		return cg != null && HasCanvasGroup(cg);
	}

	public bool HasCanvasGroup(CanvasGroup cg)
	{
		return canvasGroup == cg;
	}

	public Transform GetTransform()
	{
		return transform;
	}
}

}
