/*
 * Declares two status steps for a cooking item of a kitchen order, each answering with a bool, and
 * a lookup of a kitchen order by Guid.
 */
using System;
using Resto.Front.Api.Data.Kitchen;

namespace Plugin.App.Interfaces
{
  public interface IKitchenOrderService
  {
    bool ItemToProcessed(IKitchenOrder kitchenOrder, IKitchenOrderCookingItem kitchenOrderPosition);

    bool ItemToServed(IKitchenOrder kitchenOrder, IKitchenOrderCookingItem kitchenOrderPosition);

    IKitchenOrder GetKitchenOrder(Guid kitchenOrderId);
  }
}
