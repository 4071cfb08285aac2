using Resto.Front.Api.Data.Kitchen;

namespace Plugin.App.Extensions
{
    /// <summary>
    /// Push text telling the guest that a kitchen item is ready, naming the product as the sticker
    /// does.
    /// </summary>
    public static class KitchenOrderItemExtension
    {
        public static string GetMessage(this IKitchenOrderProductItem item)
        {
            return GetMessage(item.Product.Name);
        }

        public static string GetMessage(this IKitchenOrderCompoundItem item)
        {
            return GetMessage(item.PrimaryComponent.Product.Name);
        }

        private static string GetMessage(string productName)
        {
            return $"Ваш заказ «{productName}» готов, можно забирать!";
        }
    }
}
