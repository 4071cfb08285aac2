/*
 * Prints sticker labels for kitchen order cooking items on the terminal's sticker printer. Each
 * printed position is recorded in the item's external data, so a repeated call for it is skipped.
 * A label carries a title with the order number and client name, the product and its modifiers,
 * and a QR code to the configured welcome address with the order and position ids. The other Print
 * overload sends a ready document without that check or record.
 */
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using System.Linq;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Print;
using Serilog;
using System.Xml.Linq;
using Newtonsoft.Json;
using Plugin.App.Models;
using Plugin.Sdk.Services;

namespace Plugin.App.Services
{
  public class StickPrinterService : IStickPrinterService
  {
    /// <summary>
    /// External data key whose stored value "True" marks a position as already printed.
    /// </summary>
    private const string PositionPrintKey = "isPrint";

    private readonly ILogger _logger;
    private readonly IOperationService _operationService;
    private readonly IExternalDataService _safeExternalDataService;
    private readonly PluginConfiguration _configuration;

    public StickPrinterService(ILogger logger,
      IOperationService operationService,
      IExternalDataService safeExternalDataService,
      ConfigurationService<PluginConfiguration> configurationService)
    {
      _logger = logger;
      _operationService = operationService;
      _safeExternalDataService = safeExternalDataService;
      _configuration = configurationService.Get();
    }

    public bool IsPrinterAvailable()
    {
      var stickerPrinter = _operationService.TryGetStickerPrinter();

      return stickerPrinter != null;
    }

    public void Print(IKitchenOrder kitchenOrder, IKitchenOrderCookingItem position)
    {
      if (IsPrintPosition(kitchenOrder, position))
      {
        _logger.Information("printed document to printer: {Printer} is skip", kitchenOrder.Id);
        return;
      }

      var stickerPrinter = _operationService.TryGetStickerPrinter();
      var document = GetPrinterDocument(kitchenOrder, position);

      if (document != null)
      {
        _operationService.Print(stickerPrinter, document);
        // The mark is written only after Print returns. If printing throws, the position stays
        // unmarked and a later call tries again.
        _operationService.AddOrUpdateKitchenOrderItemExternalData(kitchenOrder, position.BaseOrderItemId, PositionPrintKey, true.ToString());
        _logger.Information("Send printed document to printer: {Printer}", stickerPrinter.Id);
        return;
      }

      _logger.Warning("Not send printed document to printer: {Printer}", stickerPrinter.Id);
    }

    public void Print(IKitchenOrder kitchenOrder, Document document)
    {
      var stickerPrinter = _operationService.TryGetStickerPrinter();

      if (document != null)
      {
        _operationService.Print(stickerPrinter, document);
        _logger.Information("Send printed document to printer: {Printer}", stickerPrinter.Id);
        return;
      }

      _logger.Warning("Not send printed empty document to printer: {Printer}", stickerPrinter.Id);
    }

    private bool IsPrintPosition(IKitchenOrder kitchenOrder, IKitchenOrderCookingItem position)
    {
      // A missing or unparseable value counts as not printed; the stored value comes from
      // true.ToString().
      return (bool.TryParse(_operationService.TryGetKitchenOrderItemExternalDataByKey(kitchenOrder, position.BaseOrderItemId, PositionPrintKey), out var result)
              && result);
    }

    private XElement GetTitle(int orderNumber, string clientName)
    {
      var query = XDocument.Parse(clientName);

      return query.Root;
    }

    private Document GetPrinterDocument(in IKitchenOrder kitchenOrder, in IKitchenOrderCookingItem position)
    {
      var document = new Document
      {
        Markup = new XElement("doc",
            new XAttribute("font", "f1"),
            new XAttribute("align", "left"))
      };

      var order = _operationService.TryGetOrderById(kitchenOrder.BaseOrderId);

      // Check-in data is JSON stored on the order; when present, it supplies the client name.
      var orderCheckin = _safeExternalDataService.TryGetOrderExternalData("CheckinData", order);

      string clientName = null;

      if (!string.IsNullOrWhiteSpace(orderCheckin))
      {
        var checkinData = JsonConvert.DeserializeObject<OrderExternalData<CheckinData>>(orderCheckin);

        if (checkinData?.Data != null)
        {
          // If check-in data exists but has no first name, a fixed fallback name is used.
          clientName = checkinData?.Data?.FirstName ?? "norvimex";
        }
      }

      var deliveryOrder = order as Resto.Front.Api.Data.Orders.IDeliveryOrder;

      // For a delivery order, the delivery client's name replaces any name taken from check-in
      // data.
      if (deliveryOrder != null)
      {
        clientName = deliveryOrder.Client.Name ?? "norvimex";
      }

      document.AddTitle(order?.Number, clientName);

      if (position is IKitchenOrderProductItem product)
      {
        // The boolean passed to AddProduct is true only when a modifier list follows; a product
        // without modifiers gets an extra np element instead.
        if (product.Modifiers.Any())
        {
          document
            .AddProduct(product.Product.Name, true)
            .AddModificator(product.Modifiers.Select(s => s.Product.Name).ToList());
        }
        else
        {
          document.AddProduct(product.Product.Name, false);
          document.Markup.Add(new XElement("np"));
        }
      }

      if (position is IKitchenOrderCompoundItem compound)
      {
        // Compound items list their common modifiers, not those of the primary component.
        document
          .AddProduct(compound.PrimaryComponent.Product.Name, true)
          .AddModificator(compound.CommonModifiers.Select(s => s.Product.Name).ToList());
      }

      document.Markup.Add(new XElement("np"));

      // Trailing slashes are trimmed from the welcome address so the query string attaches
      // directly, giving base?orderId=...&positionId=....
      document.AddQrCode($"{_configuration.WelcomeUri.TrimEnd('/')}?orderId={kitchenOrder.Id}&positionId={position.Id}");

      return document;
    }
  }
}
