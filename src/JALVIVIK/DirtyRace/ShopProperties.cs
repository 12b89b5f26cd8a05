using UnityEngine;
using System;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Shop Data structure used to capture the parameters
    /// </summary>
    [Serializable]
    public class ShopProperties
    {
        /// <summary>
        /// Unity saves these public fields because the class is Serializable, so the defaults below
        /// only seed new instances; values stored in the scene or prefab then replace them.
        /// </summary>
        public string ID;                                // the shopID on GameManager ShopData
        public string seller;                            // vendor's name code   
        /// <summary>
        /// A factory price of 200 becomes 220 at the default factor.
        /// </summary>
        public float priceFactor = 1.1f;                 // base price multiplier - 1.1 equals 10% markup from factory price
        public Transform sellerPosition;                 // place where the vendor will be standing or sitting or hang around at
        public float openingTime = 9.0f;                 // time it opens
        public float closingTime = 17.0f;                // time it closes
        public bool catalogBrandPages = true;            // if TRUE the catalog pages are divided by brands, if FALSE the catalog pages are divided by category
        public Transform exitCarPosition;
        public GameObject interior;
        public List<JALVIVIK.Vehicle.Brand> brands;
        public List<Shop.Category> categories;          // ad hoc list for ShopItem categories that are to be shown in this shop ONLY
        public string filter;
        public string catalogCover;                      // cover image slug
    }
}
