/*
 * Declares a printer availability check and two prints: one for a kitchen order's position, one
 * for a ready Document.
 */
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Print;

namespace Plugin.App.Interfaces
{
  public interface IStickPrinterService
  {
    bool IsPrinterAvailable();

    void Print(IKitchenOrder kitchenOrder, IKitchenOrderCookingItem position);

    void Print(IKitchenOrder kitchenOrder, Document document);
  }
}
