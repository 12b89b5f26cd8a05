/*
 * Represents one car part as a Unity component inside a car's object hierarchy. It tracks the
 * part's condition as a 0..1 modifier, and derives prices, repair cost and condition grades from
 * it. Parts link to their parents by serial through VFactory.Instance.GetPart rather than by
 * direct reference. Init finds the owning CarLogic up the hierarchy, replays stored dents, fills
 * empty mount transforms with EmptyNode placeholders and locates the "3D" child. While enabled,
 * each part listens to CarLogic's static update event. GetProp and SetProp move state to and from
 * a VProp, and subclasses hook in through the virtual methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class VComp : MonoBehaviour
	{
		/// <summary>
		/// When this is set, GetLabelForDetailedInfo hands every label to it and skips the built-in
		/// English table.
		/// </summary>
		public static VComp.GetLocalizedVCompLabel getLocalizedVCompLabel;

		public bool Inited
		{
			get
			{
				return this.inited;
			}
			set
			{
				// Only a false-to-true change runs Init. The setter then stores the value given,
				// so inited ends up true even if Init found no car.
				if (this.inited != value && value)
				{
					this.Init();
				}
				this.inited = value;
			}
		}

		public CarLogic Car
		{
			get
			{
				return this.car;
			}
		}

		public string PropName
		{
			get
			{
				// For example, with MountRoot "Root", a Center-mounted Motor whose mount point is
				// derived gives "Root.MotorMount.Motor".
				return string.Format("{0}.{1}.{2}", this.MountRoot, this.MountPoint, this.Id.ToString());
			}
		}

		public Brand Brand
		{
			get
			{
				return this.brand;
			}
		}

		public VComponent Id
		{
			get
			{
				return this.id;
			}
		}

		public float CurrentPrice
		{
			get
			{
				// Modifier is clamped to [maxDamage, 1] and mapped linearly onto 0..price. For
				// example, maxDamage 0.5, price 100 and Modifier 0.75 give 0.25 / 0.5 = 0.5, so
				// 50. Any Modifier at or below maxDamage is worth 0.
				float clampedModifier = Mathf.Clamp(this.Modifier, this.maxDamage, 1f);
				return Mathf.Lerp(0f, this.price, (clampedModifier - this.maxDamage) / (1f - this.maxDamage));
			}
		}

		public float SellPrice
		{
			get
			{
				float totalValue = 0f;
				// Parts includes this part itself. Loose parts (parentSerial 0) count at 90%, and
				// the total is cut to 90% again, so a loose part priced 100 adds 81.
				foreach (VComp vcomp in this.Parts)
				{
					float priceFactor = (vcomp.parentSerial == 0) ? 0.9f : 1f;
					// Air filters, oil filters, sparks and drive belts worn below maxRepairDamage
					// add nothing. Every other part always counts.
					if (vcomp.Modifier >= vcomp.maxRepairDamage || (vcomp.Id != VComponent.AirFilter && vcomp.Id != VComponent.OilFilter && vcomp.Id != VComponent.Sparks && vcomp.Id != VComponent.DriveBelt))
					{
						totalValue += vcomp.CurrentPrice * priceFactor;
					}
				}
				return totalValue * 0.9f;
			}
		}

		public float TotalPrice
		{
			get
			{
				float priceSum = 0f;
				// Sums this part and every descendant part, inactive ones included, with no sale
				// discount.
				foreach (VComp vcomp in this.Parts)
				{
					priceSum += vcomp.CurrentPrice;
				}
				return priceSum;
			}
		}

		public float Modifier
		{
			get
			{
				// The stored value is scaled by the subclass's InternalState query (-1). The base
				// version returns 1, so the getter returns the field unchanged.
				return this.modifier * this.InternalState(-1f);
			}
			set
			{
				// The setter clamps to 0..1 and passes the new value to InternalState so
				// subclasses can sync. ProcessUpdate's Damage case writes the field directly and
				// skips this call.
				this.modifier = Mathf.Clamp01(value);
				this.InternalState(this.modifier);
			}
		}

		public string StorageBox
		{
			get
			{
				return this.storageBox;
			}
			set
			{
				this.storageBox = value;
			}
		}

		public VComp Parent
		{
			get
			{
				// A parentSerial of 0 means the part has no parent. Otherwise the parent is looked
				// up in the factory registry by serial.
				if (this.parentSerial != 0)
				{
					return VFactory.Instance.GetPart(this.parentSerial);
				}
				return null;
			}
		}

		public VComp RootParent
		{
			get
			{
				if (this.Parent != null)
				{
					return this.Parent.RootParent;
				}
				return this;
			}
		}

		public string MountRoot
		{
			get
			{
				// Computed lazily. SetProp and Detach clear mountRoot so that the next read
				// recomputes it.
				if (string.IsNullOrEmpty(this.mountRoot))
				{
					this.UpdateMountRoot();
				}
				return this.mountRoot;
			}
		}

		public string MountPoint
		{
			get
			{
				// With no stored name, the name is built from Id plus the MountPosition suffix.
				// For example, a Left TailLight gives "TailLightMountL". A RearSupplementaryL tail
				// light keeps "SupplementaryTailLightMountL" with no Id prefix. Gauges use the
				// bare suffix, such as "SmallInstrumentMount", and a supercharger takes the air
				// filter's mount name.
				if (this.mountPoint == null || this.mountPoint.Length == 0)
				{
					switch (this.Id)
					{
					case VComponent.Supercharger:
						this.mountPoint = VComponent.AirFilter.ToString() + this.GetMountPositionString();
						break;
					case VComponent.RpmGauge:
					case VComponent.Speedometer:
					case VComponent.WaterTempGauge:
					case VComponent.OilTempGauge:
					case VComponent.FuelLevelGauge:
					case VComponent.BatteryChargeGauge:
					case VComponent.BatteryLevelGauge:
					case VComponent.ClockGauge:
					case VComponent.BoostGauge:
					case VComponent.TireTempGauge:
					case VComponent.MultiGauge:
						this.mountPoint = this.GetMountPositionString();
						break;
					case VComponent.TailLight:
					{
						string mountPositionString = this.GetMountPositionString();
						this.mountPoint = (mountPositionString.StartsWith("Supplementary") ? mountPositionString : (this.Id.ToString() + mountPositionString));
						break;
					}
					default:
						this.mountPoint = this.Id.ToString() + this.GetMountPositionString();
						break;
					}
				}
				return this.mountPoint;
			}
			set
			{
				this.mountPoint = value;
			}
		}

		public VComp[] Parts
		{
			get
			{
				// Includes this part and inactive descendants. A new array is built on every read,
				// so callers that loop over Parts pay for a full subtree walk each time.
				List<VComp> childParts = new List<VComp>();
				foreach (VComp childPart in base.GetComponentsInChildren<VComp>(true))
				{
					childParts.Add(childPart);
				}
				return childParts.ToArray();
			}
		}

		public List<float> Damages
		{
			get
			{
				return this.damages;
			}
		}

		public static float SFXVolume
		{
			get
			{
				return VComp.sfxVolume;
			}
		}

		public bool IsValidMechanicRoot
		{
			get
			{
				VComponent id = this.Id;
				// Body, frame, fluid, stats and cargo ids are never valid mechanic roots.
				if (id == VComponent.Bumper || id == VComponent.Frame || id == VComponent.Mirror || id == VComponent.Oil || id == VComponent.Water || id == VComponent.Window || id == VComponent.Fuel || id == VComponent.Stats)
				{
					return false;
				}
				return this.id != VComponent.Cargo;
			}
		}

		public bool UseOutline
		{
			get
			{
				return this.useOutline;
			}
			set
			{
				this.useOutline = value;
				// Init3D runs lazily here because the "3D" child may not have been found yet.
				// Without such a child, only the flag is stored.
				if (this.parent3D == null)
				{
					this.Init3D();
				}
				if (this.parent3D != null)
				{
					if (value)
					{
						Outline outline = this.parent3D.GetComponent<Outline>();
						if (outline == null)
						{
							outline = this.parent3D.gameObject.AddComponent<Outline>();
						}
						// An existing Outline is reused and restyled instead of a second one being
						// added.
						outline.OutlineWidth = 3f;
						outline.OutlineColor = Color.green;
						return;
					}
					Outline existingOutline = this.parent3D.gameObject.GetComponent<Outline>();
					if (existingOutline != null)
					{
						UnityEngine.Object.Destroy(existingOutline);
					}
				}
			}
		}

		public float RepairCost
		{
			get
			{
				float cost = 0f;
				// Parts at 0.995 or better cost nothing. Above maxRepairDamage the cost scales
				// with the missing condition, and below it the full price is charged. For example,
				// price 200, Modifier 0.8 and maxRepairDamage 0.3 give 200 × 0.2 = 40, so 20, or
				// 24 for a Motor.
				if (this.Modifier < 0.995f)
				{
					float damagedValue = (this.Modifier >= this.maxRepairDamage) ? (this.price * (1f - this.Modifier)) : this.price;
					if (this.Id == VComponent.Motor)
					{
						cost = damagedValue * 0.6f;
					}
					else
					{
						cost = damagedValue * 0.5f;
					}
				}
				return cost;
			}
		}

		public float RepairTime
		{
			get
			{
				// Same split as RepairCost: proportional to wear above maxRepairDamage, otherwise
				// the full repairTime.
				if (this.Modifier >= this.maxRepairDamage)
				{
					return this.repairTime * (1f - this.Modifier);
				}
				return this.repairTime;
			}
		}

		public bool Visible3D
		{
			get
			{
				return !(this.parent3D == null) && this.parent3D.gameObject.activeSelf;
			}
			set
			{
				if (this.parent3D == null)
				{
					this.Init3D();
				}
				if (this.parent3D != null)
				{
					this.parent3D.gameObject.SetActive(value);
				}
			}
		}

		public bool IsWearAllowed
		{
			get
			{
				// Wear applies only to parts owned by a car that is not in edit mode (EditMode 0)
				// and not AI-parking.
				return this.car != null && (this.car.EditMode == 0 && this.car.AiMode != AIMode.Parking);
			}
		}

		private void SetLayer(int layer)
		{
			if (this.parent3D == null)
			{
				this.Init3D();
			}
			if (this.parent3D != null)
			{
				// Changes the layer of each object that carries a MeshRenderer under the "3D"
				// child. Objects without a renderer keep their layer.
				MeshRenderer[] componentsInChildren = this.parent3D.GetComponentsInChildren<MeshRenderer>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					componentsInChildren[i].gameObject.layer = layer;
				}
			}
		}

		public virtual void Init(VProp p)
		{
			// Init runs before SetProp, so the stored fields from the prop overwrite whatever Init
			// left behind.
			this.Init();
			this.SetProp(p);
		}

		public virtual void Init()
		{
			// The All id serves elsewhere as a broadcast target, and a part with that id is never
			// initialised.
			if (this.id == VComponent.All)
			{
				return;
			}
			if (this.car == null)
			{
				this.car = (CarLogic)VFactory.FindComponentUp("CarLogic", base.transform, false);
			}
			// inited reflects whether an owning CarLogic was found. Damage replay and placeholder
			// creation still run either way.
			this.inited = (this.car != null);
			this.InitDamage();
			this.InitEmptyVComp();
			this.Init3D();
		}

		public virtual void PostInit()
		{
		}

		private bool Init3D()
		{
			// Returns true when the "3D" child is known, and caches it after the first hit. Only
			// direct children named "3D" (after trimming) match.
			if (this.parent3D != null)
			{
				return true;
			}
			this.defaultLayer = LayerMask.NameToLayer("Component");
			IEnumerator childEnumerator = base.transform.GetEnumerator();
			{
				while (childEnumerator.MoveNext())
				{
					object child = childEnumerator.Current;
					Transform transform = (Transform)child;
					if (transform.name.Trim() == "3D")
					{
						this.parent3D = transform;
						break;
					}
				}
			}
			if (this.parent3D != null)
			{
				this.outlineLayer = LayerMask.NameToLayer("Outline");
				// The whole part subtree, not just "3D", moves to the "Component" layer when the
				// 3D child is first found.
				this.MoveToLayer(base.transform, this.defaultLayer);
				return true;
			}
			return false;
		}

		public void SetLogic(bool logicEnabled)
		{
			// Unlike the Inited setter, this flips the flag without running Init.
			this.inited = logicEnabled;
		}

		private void MoveToLayer(Transform root, int layer)
		{
			// Sets the layer on root and then recurses depth-first through every descendant.
			root.gameObject.layer = layer;
			IEnumerator childEnumerator = root.GetEnumerator();
			{
				while (childEnumerator.MoveNext())
				{
					object child = childEnumerator.Current;
					Transform childTransform = (Transform)child;
					this.MoveToLayer(childTransform, layer);
				}
			}
		}

		public virtual void SetMountPoint(string root, Transform mount)
		{
			this.mountRoot = root;
			if (mount != null)
			{
				EmptyNode componentInChildren = mount.GetComponentInChildren<EmptyNode>(true);
				// A placeholder EmptyNode sitting directly under the mount is destroyed before
				// this part takes its place.
				if (componentInChildren != null && componentInChildren.transform.parent == mount)
				{
					UnityEngine.Object.Destroy(componentInChildren.gameObject);
				}
				base.transform.SetParent(mount, false);
				VComp vcomp = (VComp)VFactory.FindComponentUp("VComp", base.transform, true);
				// The parent link is re-derived from the VComp that FindComponentUp returns for
				// the new position, or 0 when none is found.
				this.parentSerial = ((vcomp != null) ? vcomp.serial : 0);
				this.mountPoint = mount.name;
				// For absolute parts, the 3D, colliders and SFX children are shifted by the
				// negated mount offset. A mount at (0, 1, 2) moves them to (0, -1, -2), cancelling
				// the mount's own local offset.
				if (this.isAbsolute)
				{
					Transform transform = VFactory.FindChild(base.transform, "3D");
					if (transform != null)
					{
						transform.localPosition = -mount.localPosition;
					}
					transform = VFactory.FindChild(base.transform, "colliders");
					if (transform != null)
					{
						transform.localPosition = -mount.localPosition;
					}
					transform = VFactory.FindChild(base.transform, "SFX");
					if (transform != null)
					{
						transform.localPosition = -mount.localPosition;
					}
				}
			}
		}

		public virtual bool SetMountPoint(int parent, string mountName, CarLogic owner = null)
		{
			VComp part = VFactory.Instance.GetPart(parent);
			// If the parent is unknown or the name is empty, nothing is mounted. True is still
			// returned for parentSerial 0, for a Frame, or when no owner is passed.
			if (part == null || mountName.Length == 0)
			{
				return parent == 0 || this.id == VComponent.Frame || owner == null;
			}
			if (owner != null)
			{
				this.car = owner;
			}
			else if (part != null)
			{
				this.car = (CarLogic)VFactory.FindComponentUp("CarLogic", part.transform, false);
			}
			else
			{
				this.car = (CarLogic)VFactory.FindComponentUp("CarLogic", base.transform, false);
			}
			Transform transform = null;
			if (part.serial != 0)
			{
				// Under a real parent the mount is searched in that part's subtree. A parent with
				// serial 0 makes the search run over the whole car instead.
				transform = VFactory.FindChild(part.transform, mountName);
			}
			else if (this.car != null)
			{
				transform = VFactory.FindChild(this.car.transform, mountName);
			}
			if (transform != null)
			{
				base.transform.SetParent(transform, false);
				this.mountPoint = mountName;
				this.parentSerial = part.serial;
				// A VComp directly above the mount transform overrides the parent serial taken
				// from part.
				if (transform.parent != null)
				{
					VComp parentPart = transform.parent.GetComponent<VComp>();
					if (parentPart != null)
					{
						this.parentSerial = parentPart.serial;
					}
				}
				// The mount root is inherited from the parent, so a whole subtree shares one root
				// name.
				this.mountRoot = part.MountRoot;
				if (this.isAbsolute)
				{
					Transform offsetChild = VFactory.FindChild(base.transform, "3D");
					if (offsetChild != null)
					{
						offsetChild.localPosition = -transform.localPosition;
					}
					offsetChild = VFactory.FindChild(base.transform, "colliders");
					if (offsetChild != null)
					{
						offsetChild.localPosition = -transform.localPosition;
					}
					offsetChild = VFactory.FindChild(base.transform, "SFX");
					if (offsetChild != null)
					{
						offsetChild.localPosition = -transform.localPosition;
					}
				}
				return true;
			}
			return false;
		}

		public void UpdateMountRoot()
		{
			// Defaults to "Root". Wheel-corner parts take their Suspension's mount point, for
			// example "SuspensionMountFL", so tires and brakes group per corner. Body and
			// suspension parts root at their own mount point. All other parts use the parent's
			// mount point, or keep "Root" when there is no parent.
			this.mountRoot = "Root";
			switch (this.Id)
			{
			case VComponent.Brake:
			case VComponent.Hub:
			case VComponent.Tire:
			case VComponent.Rim:
			case VComponent.SwayBar:
			{
				Suspension suspension = (Suspension)VFactory.FindComponentUp("Suspension", base.transform, false);
				if (suspension != null)
				{
					this.mountRoot = suspension.MountPoint;
					return;
				}
				break;
			}
			case VComponent.AntiRollBar:
			case VComponent.Bumper:
			case VComponent.Mirror:
			case VComponent.Numberplate:
			case VComponent.Suspension:
			case VComponent.HeadLight:
			case VComponent.TailLight:
			case VComponent.HalfAxle:
				this.mountRoot = this.MountPoint;
				return;
			default:
			{
				VComp parent = this.Parent;
				this.mountRoot = ((parent != null) ? parent.MountPoint : this.mountRoot);
				break;
			}
			}
		}

		private void SetBrand(string brandName)
		{
			// A brand string not listed here leaves the current brand unchanged.
			switch (brandName)
			{
			case "None":
				this.brand = Brand.None;
				break;
			case "Walea":
				this.brand = Brand.Walea;
				break;
			case "MuscleCar":
				this.brand = Brand.MuscleCar;
				break;
			case "SmallCar":
				this.brand = Brand.SmallCar;
				break;
			case "Buthanbang":
				this.brand = Brand.Buthanbang;
				break;
			case "Narnoo":
				this.brand = Brand.Narnoo;
				break;
			case "Wanja":
				this.brand = Brand.Wanja;
				break;
			case "Jingu":
				this.brand = Brand.Jingu;
				break;
			case "Magura":
				this.brand = Brand.Magura;
				break;
			case "Burnu":
				this.brand = Brand.Burnu;
				break;
			case "Euroa1":
				this.brand = Brand.Euroa1;
				break;
			case "Euroa2":
				this.brand = Brand.Euroa2;
				break;
			case "NicoOil":
				this.brand = Brand.NicoOil;
				break;
			case "Panania":
				this.brand = Brand.Panania;
				break;
			case "Camira":
				this.brand = Brand.Camira;
				break;
			case "Kanji":
				this.brand = Brand.Kanji;
				break;
			}
		}

		public string GetLabelForDetailedInfo(string label)
		{
			// The built-in table answers only when no localiser is installed. Unknown labels give
			// an empty string, and bracketed tokens such as "[cfm]" are returned unreplaced for
			// the caller to fill.
			if (VComp.getLocalizedVCompLabel != null)
			{
				return VComp.getLocalizedVCompLabel(label);
			}
			switch (label)
			{
			case "unit.bar":
				return "bar";
			case "unit.cfm":
				return "cfm";
			case "tiretype.street":
				return "Street";
			case "tiretype.slick":
				return "Slick";
			case "tiretype.offroad":
				return "Offroad";
			case "tiretype.drag":
				return "Drag";
			case "locked.yes":
				return "Yes";
			case "locked.no":
				return "No";
			case "barrels.single":
				return "Single";
			case "barrels.twin":
				return "Twin";
			case "distribution.L4":
				return "L4";
			case "distribution.L6":
				return "L6";
			case "distribution.V6":
				return "V6";
			case "distribution.V8":
				return "V8";
			case "material.plastic":
				return "Plastic";
			case "material.leather":
				return "Leather";
			case "material.metal":
				return "Metal";
			case "material.polishedWood":
				return "Polished wood";
			case "material.carbon":
				return "Carbon";
			case "material.steel":
				return "Steel";
			case "material.alloy":
				return "Alloy";
			case "material.magnesium":
				return "Magnesium";
			case "drivetype.NA":
				return "N/A";
			case "drivetype.FW":
				return "FW";
			case "drivetype.RW":
				return "RW";
			case "drivetype.4x4":
				return "4x4";
			case "misc.good":
				return "Good";
			case "misc.burnt":
				return "Burnt";
			case "forv.yes":
				return "Yes";
			case "forv.no":
				return "No";
			case "mufflertype.rear":
				return "Rear";
			case "mufflertype.skirt":
				return "Side";
			case "mufflertype.vertical":
				return "Vertical";
			case "turbo.stage1":
				return "STAGE-1";
			case "turbo.stage2":
				return "STAGE-2";
			case "intake.cfmlabel":
				return "Airflow: [cfm] cfm";
			case "multigauge.fuel_level":
				return "fuel level";
			case "multigauge.water_temp":
				return "water temp";
			case "multigauge.boost_gauge":
				return "boost level";
			case "multigauge.tire_temp":
				return "tire temp";
			case "info.HeadLight_protector":
				return "Headlight with protector";
			case "info.TailLight_protector":
				return "Tail and brake light with protector";
			case "info.RaceLight_protector":
				return "Racelight with protector";
			case "air.passtrough":
				return "Remaining cooling effect: [cooling]";
			case "light.color":
				return "Color: [color]";
			case "color.yellow":
				return "Yellow";
			}
			return "";
		}

		public virtual void Reset(VProp newProp = null)
		{
			// The prop is applied first, so the damage replay below uses its dent list.
			if (newProp != null)
			{
				this.SetProp(newProp);
			}
			this.InitDamage();
		}

		public void Set(VComp newComp)
		{
			// Only copies state between parts of the same Id. Any other pair is silently ignored.
			if (newComp.Id == this.Id)
			{
				this.SetProp(newComp.GetProp());
			}
		}

		public virtual void SetProp(VProp newProp)
		{
			string propName = this.PropName;
			// Each key falls back to the current value when absent, so a partial prop changes only
			// the keys it holds. The exception is "damages", where a missing key clears the dent
			// list.
			this.name = newProp.GetString("name", this.name);
			this.serial = newProp.GetInt("serial", this.serial);
			this.parentSerial = newProp.GetInt("parentSerial", this.parentSerial);
			// Clearing mountRoot makes the next MountRoot read recompute it against the possibly
			// new parent.
			this.mountRoot = "";
			this.mountPoint = newProp.GetString("mountPoint", this.mountPoint);
			float @float = newProp.GetFloat("modifier", this.modifier);
			// A NaN modifier from stored data is read as a perfect part (1) before clamping.
			if (float.IsNaN(@float))
			{
				@float = 1f;
			}
			this.modifier = Mathf.Clamp01(@float);
			this.StorageBox = newProp.GetString("storageBox", this.StorageBox);
			this.DeserializeDamages(newProp.GetString("damages", ""));
			this.SetBrand(newProp.GetString("brand", this.brand.ToString()));
		}

		public virtual VProp GetProp()
		{
			string propName = this.PropName;
			VProp vprop = new VProp();
			vprop.SetString("name", this.name);
			// "id" is written for consumers of the prop, but SetProp never reads it back.
			vprop.SetString("id", this.id.ToString());
			vprop.SetString("brand", this.brand.ToString());
			vprop.SetInt("serial", this.serial);
			vprop.SetInt("parentSerial", this.parentSerial);
			vprop.SetString("mountPoint", this.mountPoint);
			// A NaN modifier is also repaired in the field itself, so calling GetProp changes the
			// part's state.
			if (float.IsNaN(this.modifier))
			{
				this.modifier = 1f;
			}
			vprop.SetFloat("modifier", this.modifier);
			vprop.SetString("storageBox", this.StorageBox);
			vprop.SetString("damages", this.SerializeDamages());
			return vprop;
		}

		public bool SetCustomData(string customData)
		{
			// Round-trips through the prop: the current state is exported, the custom data merged
			// in, and the result applied only if VProp accepts it.
			VProp prop = this.GetProp();
			if (prop.SetCustomData(customData))
			{
				this.SetProp(prop);
				return true;
			}
			return false;
		}

		public VComp GetChild(string childType)
		{
			// Searches direct children only, by component type name, and returns the first match.
			foreach (object child in base.transform)
			{
				VComp childPart = (VComp)((Transform)child).GetComponent(childType);
				if (childPart != null)
				{
					return childPart;
				}
			}
			return null;
		}

		private Transform GetChild(Transform tr, string childType)
		{
			IEnumerator childEnumerator = tr.GetEnumerator();
			{
				while (childEnumerator.MoveNext())
				{
					object child = childEnumerator.Current;
					Transform transform = (Transform)child;
					VComp childPart = (VComp)transform.GetComponent(childType);
					if (childPart != null)
					{
						return childPart.transform;
					}
					return this.GetChild(transform, childType);
				}
			}
			return null;
		}

		protected virtual void OnEnable()
		{
			// Subscribed only while enabled, so disabled parts miss every broadcast, including
			// volume changes.
			CarLogic.OnUpdateEvent += this.ProcessUpdate;
		}

		protected virtual void OnDisable()
		{
			CarLogic.OnUpdateEvent -= this.ProcessUpdate;
		}

		public void ProcessUpdate(int carId, UpdateCommand command, float value, VComponent component, SubSystem system)
		{
			// Events are dropped until the part is initialised, and for a different subsystem of
			// this same component id.
			if (!this.inited)
			{
				return;
			}
			if (component == this.id && system != SubSystem.None && system != this.subsystem)
			{
				return;
			}
			// A message must target this car and match both the subsystem (or None) and the
			// component (or All). For example, Damage with All and None reaches every initialised
			// part of the car.
			if (this.car != null && carId == this.car.Id && (system == this.subsystem || system == SubSystem.None) && (component == this.id || component == VComponent.All))
			{
				switch (command)
				{
				case UpdateCommand.Damage:
					if (this.receiveDamage)
					{
						// Value is scaled by the part's factor, the global factor and a random
						// 0.7–1. A value of -0.1 with unit factors removes 0.07 to 0.1.
						float damage = value * this.damageFactor * VFactory.damageFactor * UnityEngine.Random.Range(0.7f, 1f);
						// A visually damageable part in near-new condition always loses at least
						// 0.01, even when the hit is smaller or positive.
						if (this.visualDamage && this.Modifier > 0.99f && damage > -0.01f)
						{
							damage = -0.01f;
						}
						this.modifier += damage;
						if (damage < 0f)
						{
							this.OnDamageSFX(damage);
						}
					}
					break;
				case UpdateCommand.Set:
					// Raw write. The clamp after the switch keeps it within 0..1.
					this.modifier = value;
					this.InternalState(value);
					break;
				case UpdateCommand.SFXVolume:
					// The volume is stored statically, so every part shares it. Each receiving
					// part still gets its hook call.
					VComp.sfxVolume = value;
					this.OnSFXVolumeChanged(value);
					break;
				case UpdateCommand.HeadLightShadow:
					this.OnHeadLightShadowChanged();
					break;
				case UpdateCommand.HeadLightOptim:
					this.OnHeadLightOptimChanged();
					break;
				case UpdateCommand.CameraChanged:
					this.OnCameraChanged(value);
					break;
				case UpdateCommand.DashboardVisibilityChanged:
					this.OnDashboardVisibilityChanged(value);
					break;
				case UpdateCommand.SFXDampening:
					this.OnOpponentSFXDampeningChanged(value == 1f);
					break;
				case UpdateCommand.InternalCommand:
					try
					{
						// The float is cast to InternalCommandType. Exceptions from subclass
						// handlers are swallowed here, so they never propagate into CarLogic's
						// event dispatch.
						this.InternalCommand((InternalCommandType)((int)value));
					}
					catch (Exception)
					{
					}
					break;
				case UpdateCommand.Notify:
					break;
				}
				// Every handled command ends with the stored modifier clamped back into 0..1.
				if (this.modifier < 0f)
				{
					this.modifier = 0f;
				}
				if (this.modifier > 1f)
				{
					this.modifier = 1f;
				}
			}
		}

		public virtual string InfoString()
		{
			return string.Format("modifier: {0} [{1}]\nserial: {2}\ninited: {3}\nconsumption: {4}", new object[]
			{
				this.modifier,
				this.GetCondition(),
				this.serial,
				this.inited,
				this.consumption
			});
		}

		public virtual void OnDamageSFX(float damage)
		{
		}

		public virtual void OnSFXVolumeChanged(float volume)
		{
		}

		public void OnOpponentSFXDampeningChanged(bool dampened)
		{
			// Opponent parts dampened by the car get half volume. Subclasses read this factor.
			this.opponentSFXDampeningVolume = (dampened ? 0.5f : 1f);
		}

		public virtual void OnHeadLightShadowChanged()
		{
		}

		public virtual void OnHeadLightOptimChanged()
		{
		}

		public virtual void OnCameraChanged(float index)
		{
		}

		public virtual void OnDashboardVisibilityChanged(float index)
		{
		}

		public virtual void SetPhotoPose(Transform gobj)
		{
		}

		public virtual float InternalState(float value = -1f)
		{
			// The base part has no internal state and reports 1 for both query (-1) and update
			// calls.
			return 1f;
		}

		public virtual void RestoreInitialTransform(GameObject obj)
		{
		}

		protected virtual void InternalCommand(InternalCommandType command)
		{
		}

		protected virtual Compatibility InternalCheckCompatibility(VComp comp)
		{
			// Base rule: any non-null part is compatible. Subclasses add type-specific checks.
			if (comp != null)
			{
				return Compatibility.Compatible;
			}
			return Compatibility.Incompatible;
		}

		public virtual void Attach(int parentSerial, string mountPoint = "")
		{
			VComp part = VFactory.Instance.GetPart(parentSerial);
			if (part == null)
			{
				return;
			}
			this.inited = false;
			// Every real part (non-zero serial) in this subtree is activated and registered with
			// the parent's car.
			foreach (VComp vcomp in base.GetComponentsInChildren<VComp>(true))
			{
				if (vcomp.serial != 0)
				{
					vcomp.gameObject.SetActive(true);
					if (part.car != null)
					{
						part.car.Register(vcomp);
					}
					foreach (VComp vcomp2 in part.Parts)
					{
						// EmptyNode placeholders on the target mount are removed and destroyed.
						// Every other part of the parent is marked uninitialised, so it must be
						// re-initialised after attaching.
						if (part.serial == vcomp2.parentSerial && vcomp2.serial == 0 && vcomp2.MountPoint == mountPoint)
						{
							if (part.car != null)
							{
								part.car.Remove(vcomp2);
							}
							UnityEngine.Object.Destroy(vcomp2.gameObject);
						}
						else
						{
							vcomp2.inited = false;
						}
					}
				}
			}
			// An empty mountPoint registers and clears placeholders but leaves the part where it
			// is in the hierarchy.
			if (mountPoint.Length > 0)
			{
				this.SetMountPoint(parentSerial, mountPoint, part.car);
			}
		}

		public virtual bool Detach(Transform newParent = null, bool detachChilds = false)
		{
			if (!this.detachable)
			{
				return false;
			}
			this.inited = false;
			this.mountRoot = null;
			foreach (VComp vcomp in base.GetComponentsInChildren<VComp>(true))
			{
				// A detachable descendant with a non-zero serial, which is itself or any one when
				// detachChilds is set, only decides whether the moving steps run when newParent is
				// given. The reparenting, deactivation and unlinking always apply to this part.
				if (vcomp.detachable && vcomp.serial != 0 && (vcomp.serial == this.serial || detachChilds) && newParent != null)
				{
					base.transform.SetParent(newParent, false);
					base.gameObject.SetActive(false);
					this.parentSerial = 0;
					this.mountPoint = "";
				}
				// Each part in the subtree loses its init flag, its cached mount root and its car
				// registration, so re-attaching must initialise it again.
				vcomp.inited = false;
				vcomp.mountRoot = null;
				if (vcomp.car != null)
				{
					vcomp.car.Remove(vcomp);
					vcomp.car = null;
				}
			}
			return true;
		}

		public void EnableTriggerColliders(bool enabled)
		{
			// Unlike the other 3D helpers, this does not call Init3D, so it does nothing until the
			// 3D child has been found.
			if (this.parent3D == null)
			{
				return;
			}
			Collider[] componentsInChildren = this.parent3D.gameObject.GetComponentsInChildren<Collider>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				if (componentsInChildren[i].isTrigger)
				{
					componentsInChildren[i].enabled = enabled;
				}
			}
		}

		public Compatibility CheckCompatibility(VComp comp)
		{
			if (comp == null)
			{
				return Compatibility.Incompatible;
			}
			// comp must own a mount whose name starts with this part's mount point, for example
			// "MotorMount" for a Center Motor.
			if (!comp.HasMountPoint(this.MountPoint))
			{
				return Compatibility.Incompatible;
			}
			// A brand mismatch returns Brand instead of Incompatible, but only when this part is
			// brand-dependent.
			if (this.brandDependent && comp.brand != this.brand)
			{
				return Compatibility.Brand;
			}
			return this.InternalCheckCompatibility(comp);
		}

		public GameObject[] GetMountPoints(bool onlyEmpty = false)
		{
			List<GameObject> mountPoints = new List<GameObject>();
			foreach (object child in base.transform)
			{
				Transform transform = (Transform)child;
				// Mounts are direct children whose name contains "Mount".
				if (transform.name.Contains("Mount"))
				{
					if (onlyEmpty)
					{
						VComp[] componentsInChildren = transform.gameObject.GetComponentsInChildren<VComp>(true);
						// With onlyEmpty, a mount is skipped when the first VComp under it has an
						// Id other than enum value 0.
						if (componentsInChildren.Length != 0 && componentsInChildren[0].Id != 0)
						{
							continue;
						}
					}
					mountPoints.Add(transform.gameObject);
				}
			}
			return mountPoints.ToArray();
		}

		public bool HasMountPoint(string mpname)
		{
			GameObject[] mountPoints = this.GetMountPoints(false);
			if (mountPoints != null)
			{
				foreach (GameObject gameObject in mountPoints)
				{
					// Prefix match, so "MountL" also matches a query for "Mount".
					if (gameObject.name.StartsWith(mpname))
					{
						return true;
					}
				}
			}
			return false;
		}

		public void InitEmptyVComp()
		{
			IEnumerator childEnumerator = base.transform.GetEnumerator();
			{
				while (childEnumerator.MoveNext())
				{
					object child = childEnumerator.Current;
					Transform transform = (Transform)child;
					if (transform.name.Contains("Mount"))
					{
						VComp[] componentsInChildren = transform.gameObject.GetComponentsInChildren<VComp>(true);
						// Only mounts with no VComp at all receive a placeholder. AddEmptyNode
						// mounts it through SetMountPoint(int, ...), which needs VFactory to
						// resolve this part's serial.
						if (componentsInChildren.Length == 0)
						{
							this.AddEmptyNode(transform.name);
						}
					}
				}
			}
		}

		public virtual string GetDetailedInfo(string str)
		{
			return str;
		}

		private VComp AddEmptyNode(string mPoint)
		{
			VComp vcomp = VFactory.Instance.CreatePart("EmptyNode", "Empty", "None");
			if (vcomp != null)
			{
				vcomp.SetMountPoint(this.serial, mPoint, this.car);
				vcomp.Init();
			}
			return vcomp;
		}

		public void InitDamage()
		{
			if (this.car != null && this.car.damageSystem)
			{
				// Visual dents are reset first, then each four-float record (x, y, z, force) is
				// replayed. For example, [0.1, 0.2, 0.3, 5] gives one hit at (0.1, 0.2, 0.3) with
				// force 5.
				this.car.damageSystem.Repair(this);
				for (int i = 0; i < this.damages.Count; i += 4)
				{
					this.car.damageSystem.ApplyDamage(this.serial, new Vector3(this.damages[i], this.damages[i + 1], this.damages[i + 2]), this.damages[i + 3]);
				}
			}
		}

		public void Repair()
		{
			// Requires car to be set, because car.damageSystem is read without a null check.
			this.damages.Clear();
			if (this.car.damageSystem)
			{
				this.car.damageSystem.Repair(this);
			}
		}

		public bool HasVisualDamage()
		{
			return this.damages.Count > 0;
		}

		public void AddDamage(Vector3 hitPoint, float force)
		{
			// Appends one four-float record, which is the layout InitDamage reads.
			this.damages.Add(hitPoint.x);
			this.damages.Add(hitPoint.y);
			this.damages.Add(hitPoint.z);
			this.damages.Add(force);
		}

		private string SerializeDamages()
		{
			if (this.damages.Count == 0)
			{
				return "";
			}
			int startIndex = 0;
			int damageCount = this.damages.Count;
			// Only the newest 200 floats (50 records) are kept. Because AddDamage appends, the
			// oldest dents are dropped first.
			if (this.damages.Count > 200)
			{
				damageCount = 200;
				startIndex = this.damages.Count - damageCount;
			}
			List<float> range = this.damages.GetRange(startIndex, damageCount);
			byte[] bytes = new byte[range.Count * 4];
			Buffer.BlockCopy(range.ToArray(), 0, bytes, 0, bytes.Length);
			// The raw float bytes in machine byte order are Base64-encoded, with '=' padding
			// turned into ';'. One record (16 bytes) ends in ";;", while three records (48 bytes)
			// need no padding.
			return Convert.ToBase64String(bytes).Replace('=', ';');
		}

		private void DeserializeDamages(string base64string)
		{
			this.damages.Clear();
			if (string.IsNullOrEmpty(base64string))
			{
				return;
			}
			// Reverses SerializeDamages: ';' back to '=', decode, then reinterpret every 4 bytes
			// as a float.
			byte[] bytes = Convert.FromBase64String(base64string.Replace(';', '='));
			float[] damageValues = new float[bytes.Length / 4];
			Buffer.BlockCopy(bytes, 0, damageValues, 0, bytes.Length);
			this.damages.AddRange(damageValues);
		}

		private string GetMountPositionString()
		{
			string mountPointName;
			switch (this.mountPosition)
			{
			case VComp.MountPosition.Center:
				mountPointName = "Mount";
				break;
			case VComp.MountPosition.Left:
				mountPointName = "MountL";
				break;
			case VComp.MountPosition.Right:
			// Rear shares Right's "MountR" suffix. Unknown positions give "<invalid_mount>", which
			// no mount name will match.
			case VComp.MountPosition.Rear:
				mountPointName = "MountR";
				break;
			case VComp.MountPosition.Front:
				mountPointName = "MountF";
				break;
			case VComp.MountPosition.FrontLeft:
				mountPointName = "MountFL";
				break;
			case VComp.MountPosition.FrontRight:
				mountPointName = "MountFR";
				break;
			case VComp.MountPosition.RearLeft:
				mountPointName = "MountRL";
				break;
			case VComp.MountPosition.RearRight:
				mountPointName = "MountRR";
				break;
			case VComp.MountPosition.SmallInstrument:
				mountPointName = "SmallInstrumentMount";
				break;
			case VComp.MountPosition.LargeInstrument:
				mountPointName = "LargeInstrumentMount";
				break;
			case VComp.MountPosition.Hood:
				mountPointName = "HoodMount";
				break;
			case VComp.MountPosition.Roof:
				mountPointName = "RoofMount";
				break;
			case VComp.MountPosition.RearSupplementaryL:
				mountPointName = "SupplementaryTailLightMountL";
				break;
			case VComp.MountPosition.RearSupplementaryR:
				mountPointName = "SupplementaryTailLightMountR";
				break;
			default:
				mountPointName = "<invalid_mount>";
				break;
			}
			return mountPointName;
		}

		public bool IsMissingAnyPart(bool includeChildren = true)
		{
			IEnumerator childEnumerator = base.transform.GetEnumerator();
			{
				while (childEnumerator.MoveNext())
				{
					object child = childEnumerator.Current;
					Transform transform = (Transform)child;
					if (transform.name.Contains("Mount"))
					{
						foreach (object mountedChild in transform.transform)
						{
							VComp mountedPart = ((Transform)mountedChild).gameObject.GetComponent<VComp>();
							// A child under a mount that has no VComp, or only a serial-0
							// placeholder, counts as missing. A mount with no children at all does
							// not count as missing.
							if (mountedPart == null || mountedPart.serial == 0)
							{
								return true;
							}
							// With includeChildren, each mounted part's own mounts are checked
							// recursively.
							if (includeChildren && mountedPart.IsMissingAnyPart(true))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		public virtual bool IsGood()
		{
			return this.Modifier > 0.95f;
		}

		public VComp.Condition GetCondition()
		{
			// Splits the range from maxDamage to 1 into five bands. With maxDamage 0.5 the band
			// width is 0.1, so Modifier 0.72 gives 2 + 1 = 3 (USED). Modifier 1 gives 6, which is
			// capped to NEW. Anything below 0.5 is BROKEN.
			float conditionStep = (1f - this.maxDamage) / 5f;
			int conditionLevel = 0;
			if (this.Modifier >= this.maxDamage)
			{
				conditionLevel = (int)((this.Modifier - this.maxDamage) / conditionStep) + 1;
			}
			return (VComp.Condition)Mathf.Min(conditionLevel, 5);
		}

		public VComp.Condition CalculateCondition(float modiferValue)
		{
			// Same banding as GetCondition, applied to a value the caller supplies instead of the
			// part's Modifier.
			float conditionStep = (1f - this.maxDamage) / 5f;
			int conditionLevel = 0;
			if (modiferValue >= this.maxDamage)
			{
				conditionLevel = (int)((modiferValue - this.maxDamage) / conditionStep) + 1;
			}
			return (VComp.Condition)Mathf.Min(conditionLevel, 5);
		}

		public static string prefabLocation = "Prefabs/Cars/Components/";

		protected bool inited;

		public VComp.MountPosition mountPosition;

		public bool brandDependent;

		public bool detachable = true;

		public bool receiveDamage = true;

		public bool visualDamage = true;

		public float damageFactor = 1f;

		public VMode visualMode = VMode.All;

		/// <summary>
		/// Condition at or below which the part is worth nothing and grades as BROKEN.
		/// </summary>
		public float maxDamage = 0.5f;

		protected CarLogic car;

		public bool isAbsolute;

		[SerializeField]
		protected Brand brand;

		[SerializeField]
		protected VComponent id;

		[Range(0f, 1f)]
		[SerializeField]
		protected float modifier = 1f;

		public SubSystem subsystem;

		public ContentOrigin contentOrigin;

		public string productID;

		public float repairTime;

		public float price;

		/// <summary>
		/// Threshold below which repairs charge the full price and time, and worn consumables drop
		/// out of SellPrice.
		/// </summary>
		public float maxRepairDamage;

		public float mass;

		public float requiredSpace;

		[HideInInspector]
		public float consumption;

		public float requiredAmper;

		[HideInInspector]
		public int serial;

		/// <summary>
		/// Serial of the parent part, resolved through VFactory. 0 means the part is loose.
		/// </summary>
		public int parentSerial;

		[SerializeField]
		private string storageBox = "";

		protected string mountRoot;

		/// <summary>
		/// Empty until set or lazily derived by the MountPoint getter.
		/// </summary>
		protected string mountPoint;

		protected static float sfxVolume = 1f;

		public AudioSource damageSFX;

		private bool useOutline;

		private int defaultLayer;

		private int outlineLayer;

		private Transform parent3D;

		/// <summary>
		/// A flat list of dent records, four floats each: hit x, y, z and force.
		/// </summary>
		private List<float> damages = new List<float>();

		protected float opponentSFXDampeningVolume = 1f;

		public enum Condition
		{
			BROKEN,
			WORNOUT,
			BAD,
			USED,
			GOOD,
			NEW,
			/// <summary>
			/// GetCondition and CalculateCondition cap at NEW, so COUNT is never returned.
			/// </summary>
			COUNT
		}

		public delegate string GetLocalizedVCompLabel(string label);

		public enum MountPosition
		{
			Center,
			Left,
			Right,
			Front,
			Rear,
			FrontLeft,
			FrontRight,
			RearLeft,
			RearRight,
			SmallInstrument,
			LargeInstrument,
			Hood,
			Roof,
			RearSupplementaryL,
			RearSupplementaryR
		}

		// Value of an UpdateCommand.InternalCommand event, handled by the parts in InternalCommand().
		public enum InternalCommandType
		{
			Paint = 0,
			Clean = 1,
			CheckTow = 2,
			TowStateChanged = 3,
			IgnitionBackfire = 4,
			StartIgnition = 5,
			StopIgnition = 6,
			MotorStarted = 7,
			MotorStop = 8,
			MotorNotStart = 9,
			AiModeChanged = 10,
			RepositionCar = 11,
			UpdateMaterials = 12,
			MechanicModeChanged = 13
		}
	}
}
