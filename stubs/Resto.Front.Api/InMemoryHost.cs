// Stand-in for the host program: a plain in-memory host. It holds the menu, orders, kitchen orders,
// external data, a sticker printer that keeps what it prints, the plugins menu, users with PINs and
// the host log, and hands itself to plug-ins through PluginContext.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    /// <summary>
    /// Keeps menu groups, orders, kitchen orders, users and plug-in menu callbacks in lists and
    /// dictionaries, which the interface methods read. ChangeKitchenOrder stores a kitchen order
    /// the first time it is seen, then pushes it, new or known, to KitchenOrderChanged subscribers.
    /// Order and item external data share one dictionary, keyed as "orderId/key" or
    /// "kitchenOrderId/itemId/key". Print queues each document on the given printer and logs its
    /// markup through Info, which timestamps the line, queues it in LogLines and writes it to the
    /// console. Because the constructor sets PluginContext's static members, the host must be built
    /// before plug-in code reads them, and the last host built replaces them.
    /// </summary>
    public record RestaurantSection(Guid Id) : IRestaurantSection;
    public record Terminal(Guid Id) : ITerminal;
    public record TerminalsGroup(Guid Id, IReadOnlyList<IRestaurantSection> Sections) : ITerminalsGroup;
    public record Product(Guid Id, string Name, IReadOnlyList<IRestaurantSection> Sections) : IProduct;

    public class ProductGroup(string name, ProductGroup parent = null) : IProductGroup
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; } = name;
        public List<IProduct> Products { get; } = [];
        public IProductGroup TryGetParent() => parent;
        public IReadOnlyList<IProduct> TryGetChildProducts() => Products;
    }

    public record Phone(string Value) : IPhone;
    public record Client(string Name, IReadOnlyList<IPhone> Phones) : IClient;
    public record Order(Guid Id, int Number) : IOrder;
    public record DeliveryOrder(Guid Id, int Number, IClient Client) : Order(Id, Number), IDeliveryOrder;

    public record ModifierItem(IProduct Product) : IKitchenOrderModifierItem;
    public record Component(IProduct Product) : IKitchenOrderCompoundItemComponent;

    public abstract record CookingItem : IKitchenOrderCookingItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Guid BaseOrderItemId { get; } = Guid.NewGuid();
        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
    }

    public record ProductItem(IProduct Product, IReadOnlyList<IKitchenOrderModifierItem> Modifiers) : CookingItem, IKitchenOrderProductItem;
    public record CompoundItem(IKitchenOrderCompoundItemComponent PrimaryComponent, IReadOnlyList<IKitchenOrderModifierItem> CommonModifiers) : CookingItem, IKitchenOrderCompoundItem;

    public record KitchenOrder(Guid BaseOrderId, IReadOnlyList<IKitchenOrderCookingItem> Items) : IKitchenOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public record Printer(Guid Id) : IPrinterRef
    {
        public ConcurrentQueue<Document> Printed { get; } = new();
    }

    public record User(string Name, string Pin, bool IsAdministrator) : IUser;

    /// <summary>The PIN keypad: answers with the PIN the person typed, or null for cancel.</summary>
    public record ViewManager(string TypedPin) : IViewManager
    {
        public string ShowPinDialog(string title) => TypedPin;
    }

    public class InMemoryHost : IOperationService, INotificationService, ILog
    {
        private readonly Subject<EntityChangedEventArgs<IKitchenOrder>> _kitchenOrderChanged = new();
        private readonly ConcurrentDictionary<string, string> _externalData = new();

        public InMemoryHost(string configsDirectory, TerminalsGroup terminalsGroup)
        {
            TerminalsGroup = terminalsGroup;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Log = this;
            PluginContext.ConfigsDirectory = configsDirectory;
        }

        public Terminal Terminal { get; } = new(Guid.NewGuid());
        public TerminalsGroup TerminalsGroup { get; set; }
        public List<ProductGroup> ProductGroups { get; } = [];
        public List<IOrder> Orders { get; } = [];
        public List<KitchenOrder> KitchenOrders { get; } = [];
        public List<User> Users { get; } = [];
        public Printer StickerPrinter { get; set; }
        public ConcurrentDictionary<string, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)>> PluginsMenu { get; } = new();
        public ConcurrentQueue<string> LogLines { get; } = new();

        public IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged => _kitchenOrderChanged;

        /// <summary>A waiter sends or changes a kitchen order.</summary>
        public void ChangeKitchenOrder(KitchenOrder kitchenOrder)
        {
            if (!KitchenOrders.Contains(kitchenOrder))
            {
                KitchenOrders.Add(kitchenOrder);
            }
            _kitchenOrderChanged.OnNext(new EntityChangedEventArgs<IKitchenOrder>(kitchenOrder));
        }

        public void SetOrderExternalData(IOrder order, string key, string value) => _externalData[$"{order.Id}/{key}"] = value;

        public void PressPluginsMenuButton(string caption, IViewManager viewManager) => PluginsMenu[caption]((viewManager, null));

        public IOrder TryGetOrderById(Guid orderId) => Orders.FirstOrDefault(o => o.Id == orderId);
        public IKitchenOrder TryGetKitchenOrderById(Guid kitchenOrderId) => KitchenOrders.FirstOrDefault(o => o.Id == kitchenOrderId);

        public bool ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IReadOnlyList<IKitchenOrderCookingItem> items, IReadOnlyList<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status)
        {
            if (!items.All(kitchenOrder.Items.Contains))
            {
                return false;
            }
            foreach (var item in items.Cast<CookingItem>())
            {
                item.ProcessingStatus = status;
            }
            return true;
        }

        public IReadOnlyList<IProductGroup> GetProductGroups() => ProductGroups;
        public IProductGroup GetProductGroupById(Guid productGroupId) => ProductGroups.First(g => g.Id == productGroupId);
        public IReadOnlyList<IProductGroup> TryGetChildGroupsByProductGroup(IProductGroup productGroup) => ProductGroups.Where(g => g.TryGetParent() == productGroup).ToList();
        public IReadOnlyList<IProduct> GetChildProductsByProductGroup(IProductGroup productGroup) => productGroup.TryGetChildProducts();
        public ITerminal GetHostTerminal() => Terminal;
        public ITerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;
        public IReadOnlyList<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup) => ((TerminalsGroup)terminalsGroup).Sections;
        public IReadOnlyList<IRestaurantSection> GetIncludedInMenuSectionsByProduct(IProduct product) => ((Product)product).Sections;
        public IPrinterRef TryGetStickerPrinter() => StickerPrinter;

        public void Print(IPrinterRef printer, Document document)
        {
            ((Printer)printer ?? throw new ArgumentNullException(nameof(printer))).Printed.Enqueue(document);
            Info($"Printer {printer.Id}: {document.Markup}");
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key) => _externalData.TryGetValue($"{order.Id}/{key}", out var value) ? value : null;
        public string TryGetKitchenOrderItemExternalDataByKey(IKitchenOrder kitchenOrder, Guid orderItemId, string key) => _externalData.TryGetValue($"{kitchenOrder.Id}/{orderItemId}/{key}", out var value) ? value : null;
        public void AddOrUpdateKitchenOrderItemExternalData(IKitchenOrder kitchenOrder, Guid orderItemId, string key, string value) => _externalData[$"{kitchenOrder.Id}/{orderItemId}/{key}"] = value;
        public IUser TryGetUserByPin(string pin) => Users.FirstOrDefault(u => pin != null && u.Pin == pin);

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback)
        {
            PluginsMenu[caption] = callback;
            return Disposable.Create(() => PluginsMenu.TryRemove(caption, out _));
        }

        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:HH:mm:ss.fff} {level} {message}";
            LogLines.Enqueue(line);
            Console.WriteLine(line);
        }
    }
}
