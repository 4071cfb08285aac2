/*
 * Declares the product-group checkbox list, optionally for a given PluginConfiguration, and a
 * filter over kitchen cooking items.
 */
using System.Collections.Generic;
using Plugin.App.Models;
using Resto.Front.Api.Data.Kitchen;

namespace Plugin.App.Interfaces
{
  public interface IProductGroupService
  {
    List<ProductGroupCheckboxModel> GetProductGroups(PluginConfiguration config = null);

    IReadOnlyList<IKitchenOrderCookingItem> ProductsAvailable(IReadOnlyList<IKitchenOrderCookingItem> kitchenItems);
  }
}
