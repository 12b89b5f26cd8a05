/*
 * Describes one purchasable vehicle component and works out its shop price. The constructor fills
 * the item either from localized blueprint keys or from a prefab named by a "folder/name" source.
 * Any object it loads to read properties from is destroyed once the reading is done.
 * GetSellingPrice scales the base price and rounds it up to a price step, and ShopItemComparer
 * orders items for listings.
 */
using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ShopItem
    {
        public string               name;
        public string               productID;
        public Brand                brand;
        public VComponent           type;
        public float                mass;
        public float                space;
        public float                price;
        /// <summary>
        /// Holds tire-type and rim-material strings. These are filled only for wheel blueprints,
        /// rims and tires.
        /// </summary>
        public List<string>         properties = new List<string>();

        // UI
        public string               localizedName;
        /// <summary>
        /// The brand prefix is left out when the brand is Brand.None. Otherwise the full name is
        /// the localized brand, a space, then the localized component name.
        /// </summary>
        public string               localizedFullName
        {
            get
            {
                if (brand == Brand.None)
                    return string.Format("vcomp.name." + name).i18n();
                else
                    return ("vcomp.brand." + brand.ToString()).i18n() + " " + string.Format("vcomp.name." + name).i18n();
            }
        }
        public string               detailedInfo;
        public Shop.Category        category;

        // BLUEPRINT
        public bool                 blueprint;
        public ContentOrigin        contentOrigin;

        public ShopItem(string source, bool blueprint, ContentOrigin origin)
        {
            this.blueprint = blueprint;
            // Blueprint values all come from localized strings under "products.<source>". Numbers
            // are parsed with the invariant culture, so a failed parse leaves that field at 0.
            // Enum.Parse throws on a brand or category name it does not know. type and
            // localizedName keep their defaults on this path.
            if (blueprint)
            {
                name = source;
                contentOrigin = origin;
                string baseKey = "products." + source;
                productID = (baseKey + ".productid").i18n();
                float.TryParse((baseKey + ".weight").i18n(), NumberStyles.Float, CultureInfo.InvariantCulture, out mass);
                float.TryParse((baseKey + ".space").i18n(),  NumberStyles.Float, CultureInfo.InvariantCulture, out space);
                float.TryParse((baseKey + ".price").i18n(),  NumberStyles.Float, CultureInfo.InvariantCulture, out price);
                brand = (Brand)System.Enum.Parse(typeof(Brand), (baseKey + ".brand").i18n());
                category = (Shop.Category)System.Enum.Parse(typeof(Shop.Category), (baseKey + ".category").i18n());
                // Wheels are instantiated from the blueprint only to read two values. The tire
                // type is searched for down the hierarchy, and the rim material is read from the
                // root object. The instance is then destroyed.
                if (category == Shop.Category.Wheel)
                {
                    VComp comp = VFactory.Instance.LoadFromBlueprint(name);
                    Tire tire = (Tire)VFactory.FindComponentDown("Tire", comp.transform);
                    if (tire)
                    {
                        properties.Add(tire.Type.ToString());
                    }

                    Rim rim = comp.GetComponent<Rim>();
                    if (rim)
                    {
                        properties.Add(rim.rimMaterial.ToString());
                    }

                    UnityEngine.Object.Destroy(comp.gameObject);
                }
            }
            else
            {
                // split[0] is passed as the second argument to LoadPrefab and split[1] becomes the
                // name. A source without '/' makes split[1] throw.
                string[] split = source.Split('/');
                VComp comp = VFactory.LoadPrefab(split[1], split[0]);
                // If the prefab does not load, every field except blueprint keeps its default,
                // including name and contentOrigin.
                if (comp != null)
                {
                    name = split[1];
                    contentOrigin = origin;
                    productID = comp.productID;
                    brand      = comp.Brand;
                    type       = comp.Id;
                    mass       = comp.mass;
                    space      = comp.requiredSpace;
                    price      = comp.price;
                    localizedName = string.Format("vcomp.name." + name).i18n();
                    detailedInfo = comp.GetDetailedInfo(("vcomp.info." + type.ToString()).i18n());
                    category = Shop.GetCategoryForType(this.type);
                    // These casts depend on the component Id matching the runtime class: Rim for
                    // VComponent.Rim, Tire for VComponent.Tire.
                    if (this.type == VComponent.Rim)
                    {
                        Rim rim = (Rim) comp;
                        properties.Add(rim.rimMaterial.ToString());
                    }

                    if (this.type == VComponent.Tire)
                    {
                        Tire tire = (Tire) comp;
                        properties.Add(tire.Type.ToString());
                    }

                    UnityEngine.Object.Destroy(comp.gameObject);
                }
            }
        }

        public float GetSellingPrice(float priceFactor)
        {
            // Each band rounds up to a coarser step. For example, 1234 × 1.0 falls in the
            // 1000–5000 band: ceil(24.68) × 50 = 1250. A price of 99.2 becomes 100, and that
            // result is not rounded again by a later band.
            float finalPrice = price * priceFactor;

            // Realistic rounding logic
            if (finalPrice < 100f)
            {
                finalPrice = Mathf.Ceil(finalPrice);
            }
            else if (finalPrice < 500f)
            {
                finalPrice = Mathf.Ceil(finalPrice / 5f) * 5f;
            }
            else if (finalPrice < 1000f)
            {
                finalPrice = Mathf.Ceil(finalPrice / 10f) * 10f;
            }
            else if (finalPrice < 5000f)
            {
                finalPrice = Mathf.Ceil(finalPrice / 50f) * 50f;
            }
            else
            {
                finalPrice = Mathf.Ceil(finalPrice / 100f) * 100f;
            }

            return finalPrice;
        }
    }

    class ShopItemComparer : IComparer<ShopItem>
    {
        private Shop.OrderBy orderBy;

        public ShopItemComparer(Shop.OrderBy orderBy)
        {
            this.orderBy = orderBy;
        }

        /// <summary>
        /// CATEGORY sorts by category, then type, then localized full name. TYPE sorts by type,
        /// then name. Any other mode sorts by productID only.
        /// </summary>
        public int Compare(ShopItem a, ShopItem b)
        {
            if (orderBy == Shop.OrderBy.CATEGORY)
            {
                if (a.category != b.category)
                {
                    // Subtracting two enum values gives a negative or positive result according to
                    // their declared order, which is all that IComparer needs.
                    return (int)(a.category - b.category);
                }

                if (a.type != b.type)
                {
                    return (int)(a.type - b.type);
                }

                return a.localizedFullName.CompareTo(b.localizedFullName);
            }
            else if (orderBy == Shop.OrderBy.TYPE)
            {
                if (a.type != b.type)
                {
                    return (int)(a.type - b.type);
                }

                return a.localizedFullName.CompareTo(b.localizedFullName);
            }

            return a.productID.CompareTo(b.productID);
        }
    }
}
