/*
 * Two catalog filters, attached by Catalog.Init from a type name, that admit only tires, wheels
 * and rims and reject every other category. CatalogFilterBurnuNoordu admits tires and wheels
 * tagged street or offroad, and only rims tagged steel. CatalogFilterBurnuYanagin admits tires and
 * wheels without an offroad tag, and every rim.
 */
namespace JALVIVIK.DirtyRace
{
	public class CatalogFilterBurnuNoordu : CatalogFilter
	{
		#region implemented abstract members of CatalogFilter
		public override bool IsValid(ShopItem item)
		{
			if(item.category == Shop.Category.Tire)
			{
				if(item.properties.Contains("street") || item.properties.Contains("offroad"))
				{
					return true;
				}
			}

			else if(item.category == Shop.Category.Wheel)
			{
				if(item.properties.Contains("street") || item.properties.Contains("offroad"))
				{
					return true;
				}
			}
			else if(item.category == Shop.Category.Rim)
			{
				if(item.properties.Contains("steel"))
				{
					return true;
				}
			}

			return false;
		}
		#endregion
	}

	public class CatalogFilterBurnuYanagin : CatalogFilter
	{
		#region implemented abstract members of CatalogFilter
		public override bool IsValid(ShopItem item)
		{
			if(item.category == Shop.Category.Tire)
			{
				// A tire with no tags at all passes here, unlike in the Noordu filter.
				if(item.properties.Contains("offroad") == false)
				{
					return true;
				}
			}
			else if(item.category == Shop.Category.Wheel)
			{
				if(item.properties.Contains("offroad") == false)
				{
					return true;
				}
			}
			else if(item.category == Shop.Category.Rim)
			{
				return true;
			}

			return false;
		}
		#endregion
	}
}
