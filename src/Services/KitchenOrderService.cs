/*
 * Moves single cooking items of a kitchen order to the processing-complete or served status
 * through the host operation service, and looks up kitchen orders by id. Both status methods share
 * one private helper. The helper wraps the item in a one-element list and reports success as a
 * boolean instead of throwing.
 */
using Plugin.Sdk.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;

namespace Plugin.App.Services
{
  public class KitchenOrderService : IKitchenOrderService
  {
    private readonly ILogger _logger;
    private readonly IOperationService _operationService;

    public KitchenOrderService(ILogger logger, IOperationService operationService)
    {
      _logger = logger;
      _operationService = operationService;
    }

    /// <summary>
    /// Failures from the operation service are logged and returned as false, so callers never see
    /// an exception.
    /// </summary>
    private bool ChangeCookingItemStatus(IKitchenOrder kitchenOrder, IKitchenOrderCookingItem kitchenOrderPosition, KitchenOrderItemProcessingStatus status)
    {
      try
      {
        IReadOnlyList<IKitchenOrderCookingItem> items = new List<IKitchenOrderCookingItem>() { kitchenOrderPosition, };
        // No modifier items are passed, so only the cooking item itself changes status.
        IReadOnlyList<IKitchenOrderModifierItem> orderModifiers = new List<IKitchenOrderModifierItem>();

        return _operationService.ChangeKitchenOrderItemsProcessingStatus(kitchenOrder, items, orderModifiers, status);
      }
      catch (Exception exception)
      {
        _logger.WithoutSentry().Error(exception, "Error processing item");
      }

      return false;
    }

    public bool ItemToProcessed(IKitchenOrder kitchenOrder, IKitchenOrderCookingItem kitchenOrderPosition)
    {
      return ChangeCookingItemStatus(kitchenOrder, kitchenOrderPosition, KitchenOrderItemProcessingStatus.ProcessingComplete);
    }

    public bool ItemToServed(IKitchenOrder kitchenOrder, IKitchenOrderCookingItem kitchenOrderPosition)
    {
      return ChangeCookingItemStatus(kitchenOrder, kitchenOrderPosition, KitchenOrderItemProcessingStatus.Served);
    }

    public IKitchenOrder GetKitchenOrder(Guid kitchenOrderId)
    {
      return _operationService.TryGetKitchenOrderById(kitchenOrderId);
    }
  }
}
