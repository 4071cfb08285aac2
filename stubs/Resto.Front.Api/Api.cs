// Stand-in for the host program's plug-in API (Resto.Front.Api): only the types and members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute(int moduleId) : Attribute
    {
        public int ModuleId { get; } = moduleId;
    }
}

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        IOrder TryGetOrderById(Guid orderId);
        IKitchenOrder TryGetKitchenOrderById(Guid kitchenOrderId);
        bool ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IReadOnlyList<IKitchenOrderCookingItem> items, IReadOnlyList<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status);
        IReadOnlyList<IProductGroup> GetProductGroups();
        IProductGroup GetProductGroupById(Guid productGroupId);
        IReadOnlyList<IProductGroup> TryGetChildGroupsByProductGroup(IProductGroup productGroup);
        IReadOnlyList<IProduct> GetChildProductsByProductGroup(IProductGroup productGroup);
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IReadOnlyList<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup);
        IReadOnlyList<IRestaurantSection> GetIncludedInMenuSectionsByProduct(IProduct product);
        IPrinterRef TryGetStickerPrinter();
        void Print(IPrinterRef printer, Document document);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        string TryGetKitchenOrderItemExternalDataByKey(IKitchenOrder kitchenOrder, Guid orderItemId, string key);
        void AddOrUpdateKitchenOrderItemExternalData(IKitchenOrder kitchenOrder, Guid orderItemId, string key, string value);
        IUser TryGetUserByPin(string pin);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged { get; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }

    public interface IUser
    {
        bool IsAdministrator { get; }
    }

    public interface IReceiptPrinter;

    /// <summary>What the host hands to a loaded plug-in.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static ILog Log { get; set; }
        public static string ConfigsDirectory { get; set; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Asks the user for a PIN; null when cancelled.</summary>
        string ShowPinDialog(string title);
    }
}

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>(T entity) : EventArgs
    {
        public T Entity { get; } = entity;
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProductGroup
    {
        Guid Id { get; }
        string Name { get; }
        IProductGroup TryGetParent();
        IReadOnlyList<IProduct> TryGetChildProducts();
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminal
    {
        Guid Id { get; }
    }

    public interface ITerminalsGroup;
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection;
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        IClient Client { get; }
    }

    public interface IClient
    {
        string Name { get; }
        IReadOnlyList<IPhone> Phones { get; }
    }

    public interface IPhone
    {
        string Value { get; }
    }
}

namespace Resto.Front.Api.Data.Kitchen
{
    public enum KitchenOrderItemProcessingStatus { Idle, Processing, ProcessingComplete, Served }

    public interface IKitchenOrder
    {
        Guid Id { get; }
        Guid BaseOrderId { get; }
        IReadOnlyList<IKitchenOrderCookingItem> Items { get; }
    }

    public interface IKitchenOrderCookingItem
    {
        Guid Id { get; }
        Guid BaseOrderItemId { get; }
    }

    public interface IKitchenOrderModifierItem
    {
        IProduct Product { get; }
    }

    public interface IKitchenOrderProductItem : IKitchenOrderCookingItem
    {
        IProduct Product { get; }
        IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; }
    }

    public interface IKitchenOrderCompoundItemComponent
    {
        IProduct Product { get; }
    }

    public interface IKitchenOrderCompoundItem : IKitchenOrderCookingItem
    {
        IKitchenOrderCompoundItemComponent PrimaryComponent { get; }
        IReadOnlyList<IKitchenOrderModifierItem> CommonModifiers { get; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public interface IPrinterRef
    {
        Guid Id { get; }
    }

    public class Document
    {
        public XElement Markup { get; set; }
    }
}
