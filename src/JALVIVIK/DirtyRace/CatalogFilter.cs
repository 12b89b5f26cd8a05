/*
 * Base component for item filters: IsValid says whether a ShopItem may appear.
 */
namespace JALVIVIK.DirtyRace
{
	using UnityEngine;

	public abstract class CatalogFilter : MonoBehaviour
	{
		public abstract bool IsValid(ShopItem item);
	}
}
