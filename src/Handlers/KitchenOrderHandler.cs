/*
 * Ties the kitchen flow together. When a kitchen order changes, it prints a sticker for each item
 * returned by the product-group service. When the serial scanner reads a sticker, it marks that
 * item processed and pushes a ready message to the guest's phone. The scanner subscription is
 * rebuilt on each configuration change, since the port name comes from there. All three streams
 * are throttled, and printing and scan handling catch and log their own exceptions.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Handlers
{
    [Precreation]
    public class KitchenOrderHandler : IEventsHandler, IDisposable
    {
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;
        private readonly IPushWooshService _pushWooshService;
        private readonly IProductGroupService _productGroupService;
        private readonly IDeviceService _deviceService;
        private readonly IStickPrinterService _stickPrinterService;
        private readonly IKitchenOrderService _kitchenOrderService;
        private readonly IExternalDataService _safeExternalDataService;

        /// <summary>
        /// Replaced in the throttled configuration callback; read by ScanSubscribe and OnError.
        /// </summary>
        private PluginConfiguration _configuration;

        /// <summary>
        /// Kept in its own field so ScanSubscribe can dispose the previous connection before
        /// opening a new one.
        /// </summary>
        private IDisposable _scanSubscription;

        /// <summary>
        /// Owns the configuration and kitchen-order subscriptions.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();

        public KitchenOrderHandler(IOperationService operationService,
                                   INotificationService notificationService,
                                   ILogger logger,
                                   IPushWooshService pushWooshService,
                                   IProductGroupService productGroupService,
                                   IDeviceService deviceService,
                                   IStickPrinterService stickPrinterService,
                                   IKitchenOrderService kitchenOrderService,
                                   IExternalDataService safeExternalDataService,
                                   ConfigurationService<PluginConfiguration> configurationService)
        {
            _operationService = operationService;
            _logger = logger;
            _pushWooshService = pushWooshService;
            _productGroupService = productGroupService;
            _deviceService = deviceService;
            _stickPrinterService = stickPrinterService;
            _kitchenOrderService = kitchenOrderService;
            _safeExternalDataService = safeExternalDataService;

            // Initial snapshot, used by the first ScanSubscribe call at the end of the
            // constructor.
            _configuration = configurationService.Get();

            // Nulls are dropped first. Throttle then passes a change on only after 1 second with
            // no newer one, so a burst of saves reconnects the scanner once, using the last value.
            configurationService.Changed
                                .WhereNotNull()
                                .Throttle(1.ToSeconds())
                                .Subscribe(conf =>
                                {
                                    _configuration = conf;
                                    ScanSubscribe();
                                })
                                .DisposeWith(_disposables);

            // Throttle of 1 second for each kitchen order: of several changes to one order arriving
            // within that time, only the last one reaches CreateKitchenOrder; other orders pass on.
            notificationService.KitchenOrderChanged
                               .GroupByUntil(args => args.Entity.Id, changes => changes.Throttle(1.ToSeconds()))
                               .SelectMany(changes => changes.TakeLast(1))
                               .Subscribe(CreateKitchenOrder)
                               .DisposeWith(_disposables);

            // Runs after both subscriptions are in place, using the configuration read above.
            ScanSubscribe();
        }

        /// <summary>
        /// Opens the configured port at 115200 baud, 8 data bits, no parity and one stop bit. A
        /// failure to connect is logged and leaves _scanSubscription null.
        /// </summary>
        private void ScanSubscribe()
        {
            try
            {
                _scanSubscription?.Dispose();
                // Cleared before reconnecting, so that if Connect throws, the field does not keep
                // a disposed subscription.
                _scanSubscription = null;

                // A read followed by the same read within 500 ms is dropped in favour of the later
                // one, so a double scan of one sticker is handled once. Stream errors go to OnError.
                _scanSubscription = _deviceService.Connect(_configuration.SerialPortName, 115200, Parity.None, 8, StopBits.One)
                                                  .GroupByUntil(scan => scan, scans => scans.Throttle(500.ToMilliseconds()))
                                                  .SelectMany(scans => scans.TakeLast(1))
                                                  .Subscribe(ToCookingComplete, OnError);
            }
            catch (Exception e)
            {
                _logger.WithoutSentry().Error(e, "Error connecting to the scanner for port {0}", _configuration.SerialPortName);
            }
        }

        /// <summary>
        /// Logs only the port name, not the exception. An errored Rx stream ends, so scans resume
        /// only when the next configuration change calls ScanSubscribe.
        /// </summary>
        private void OnError(Exception ex)
        {
            _logger.WithoutSentry().Warning("Failed to connect to the scanner for port {0}", _configuration.SerialPortName);
        }

        /// <summary>
        /// Prints one sticker per item returned by the service for the changed kitchen order. A
        /// failing print is logged, and the loop goes on to the next item.
        /// </summary>
        private void CreateKitchenOrder(EntityChangedEventArgs<IKitchenOrder> entityChangedEventArgs)
        {
            // Item filtering by product group happens inside the service; this method prints
            // whatever it returns.
            var availableItems = _productGroupService.ProductsAvailable(entityChangedEventArgs.Entity.Items);

            foreach (var kitchenOrderItem in availableItems)
            {
                try
                {
                    _stickPrinterService.Print(entityChangedEventArgs.Entity, kitchenOrderItem);
                }
                catch (Exception e)
                {
                    _logger.WithoutSentry().Error(e, "Printed position is failed");
                }
            }
        }

        /// <summary>
        /// Parses order and position ids from a scan, marks the item processed, then finds a phone
        /// and sends the push. Any missing piece ends handling silently, and exceptions are logged.
        /// </summary>
        private void ToCookingComplete(string scan)
        {
            try
            {
                var attributes = scan.GetScanAttributes();

                // TryGetValue leaves Guid.Empty when a key is absent, and the check below treats
                // that as an unusable scan.
                attributes.TryGetValue("orderId", out var orderId);
                attributes.TryGetValue("positionId", out var positionId);

                if (orderId == Guid.Empty || positionId == Guid.Empty)
                {
                    return;
                }

                // An order id for which the service returns null ends handling without a message.
                var kitchenOrder = _kitchenOrderService.GetKitchenOrder(orderId);
                if (kitchenOrder is null)
                {
                    return;
                }

                var kitchenPosition = kitchenOrder.Items.FirstOrDefault(position => position.Id.Equals(positionId));
                if (kitchenPosition is null)
                {
                    return;
                }

                // The item is marked processed before the phone lookup, so a scan counts as cooked
                // even when no push can be sent.
                _kitchenOrderService.ItemToProcessed(kitchenOrder, kitchenPosition);
                
                // BaseOrderId links the kitchen order to the front order, whose number and client
                // are needed for the push.
                var order = _operationService.TryGetOrderById(kitchenOrder.BaseOrderId);
                if (order is null)
                {
                    return;
                }

                string rawNumber = null;

                if (order is IDeliveryOrder deliveryOrder)
                {
                    // Delivery orders take the client's first phone with any leading '+' removed,
                    // e.g. "+123" becomes "123".
                    rawNumber = deliveryOrder.Client?.Phones.FirstOrDefault()?.Value.TrimStart('+');
                }

                // The check-in phone is a fallback, used only when rawNumber is still null.
                var data = _safeExternalDataService.TryGetOrderExternalData("CheckinData", order);
                if (!string.IsNullOrWhiteSpace(data))
                {
                    var externalData = JsonConvert.DeserializeObject<OrderExternalData<CheckinData>>(data);
                    // An empty delivery phone is not null, so it blocks this fallback and handling
                    // then stops at the whitespace check.
                    if (externalData.Data != null && rawNumber is null)
                    {
                        rawNumber = externalData.Data?.UserPhone;
                    }
                }

                // Without a usable phone no push is sent, while the item stays processed.
                if (string.IsNullOrWhiteSpace(rawNumber))
                {
                    return;
                }

                // The message text depends on the item type; any other item kind gives an empty
                // message, which is still sent.
                var message = kitchenPosition switch
                {
                    IKitchenOrderProductItem product => product.GetMessage(),
                    IKitchenOrderCompoundItem compound => compound.GetMessage(),
                    _ => string.Empty
                };

                // The title carries the order number, e.g. order 42 gives "Заказ: 42";
                // CancellationToken.None means the send cannot be cancelled from here.
                _pushWooshService.SendPush(rawNumber, $"Заказ: {order.Number}", message, CancellationToken.None);
            }
            catch (Exception ex)
            {
                // Logs the exception with its own message as the template.
                _logger.WithoutSentry().Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Releases the configuration and kitchen-order subscriptions and closes the scanner port.
        /// </summary>
        public void Dispose()
        {
            _disposables?.Dispose();
            _scanSubscription?.Dispose();
        }
    }
}
