/*
 * Pairs a shop item, looked up by product ID, with a quantity; an unknown ID leaves item null and
 * count zero.
 */
namespace JALVIVIK.DirtyRace
{
    public class ShoppingCartItem
    {
        public ShopItem item;
        public int count;
        
        public ShoppingCartItem(string productID, int count = 1)
        {
            item = GM.Instance.Shop.GetItem(productID);
            if (item == null)
            {
                return;
            }
            this.count = count;
        }
    }
}
