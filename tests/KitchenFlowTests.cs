/*
 * Follows kitchen orders through the plug-in. Sending one from the host prints one sticker per
 * cooking item whose product is in a selected group. Scanning a sticker's QR text on the scanner
 * pty marks that item cooked and pushes a message to the guest, and the public services can serve
 * an item or post an event directly. Orders and items are the in-memory host's own records, so
 * their statuses can be read back after the plug-in changes them, and printed stickers are read
 * from the sticker printer's queue. The push recipient comes from the delivery client's phone or,
 * failing that, from the order's check-in data.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.InMemory;
using Xunit;

namespace Plugin.App.Tests
{
    public class KitchenFlowTests
    {
        /// <summary>
        /// Each test copies this order with a new Id, so orders never repeat across tests. Its
        /// number 12 and the client's name show up on the sticker, and the phone is expected at the
        /// push server without its leading plus.
        /// </summary>
        internal static readonly DeliveryOrder Delivery = new(Guid.NewGuid(), 12, new Client("Анна", [new Phone("+79990001122")]));

        /// <summary>
        /// The QR text is the sticker's link, and the item id follows its last '='.
        /// </summary>
        private static string Qr(Document document) => document.Markup.Element("qrcode").Value;

        [Fact]
        public void EachItemOfASelectedGroupGetsOneSticker()
        {
            using var run = new PluginRun();
            var withModifier = new ProductItem(run.Latte, [new ModifierItem(run.Syrup)]);
            var plain = new ProductItem(run.Latte, []);
            var compound = new CompoundItem(new Component(run.Latte), [new ModifierItem(run.Syrup)]);
            // The configuration selects only Кофе, so the three Латте items print and the Чизкейк
            // item does not. Together with the item from elsewhere, that makes four stickers.
            var kitchenOrder = run.SendToKitchen(Delivery with { Id = Guid.NewGuid() }, withModifier, plain, compound, new ProductItem(run.Cake, []));
            // Within the same second, a kitchen order whose base order is not on this terminal.
            var elsewhere = new ProductItem(run.Latte, []);
            run.Host.ChangeKitchenOrder(new KitchenOrder(Guid.NewGuid(), [elsewhere]));

            PluginRun.WaitUntil(() => run.Host.StickerPrinter.Printed.Count == 4);
            // Keys each sticker by the item id after the last '=' in its QR text. ToDictionary
            // also fails if two stickers carry the same id.
            var stickers = run.Host.StickerPrinter.Printed.ToDictionary(d => Guid.Parse(Qr(d).Split('=').Last()));
            Assert.Equal(new[] { withModifier.Id, plain.Id, compound.Id, elsewhere.Id }.OrderBy(id => id), stickers.Keys.OrderBy(id => id));
            // With no order on this terminal, the sticker's order line is empty.
            Assert.Equal("", stickers[elsewhere.Id].Markup.Element("f2").Value);
            // The QR text is the configured WelcomeUri followed by the kitchen order id and the
            // item id.
            Assert.Equal($"https://web.norvimex.example/main/ru/#Xm?orderId={kitchenOrder.Id}&positionId={plain.Id}", Qr(stickers[plain.Id]));
            // The order line here is 16 characters long: 12, then ten dots, then the client's name
            // in upper case.
            Assert.Equal("12..........АННА", stickers[plain.Id].Markup.Element("f2").Value);
            Assert.Equal(["np", "f2", "wrap", "np", "np", "qrcode"], stickers[plain.Id].Markup.Elements().Select(e => e.Name.LocalName));
            // A modifier adds a second cut line, and the plain item has a wrap line in its place.
            Assert.Equal(["np", "f2", "cut", "np", "cut", "np", "qrcode"], stickers[withModifier.Id].Markup.Elements().Select(e => e.Name.LocalName));
            // A compound item shows its primary component in upper case and each common modifier
            // as "+ " and its name in lower case.
            Assert.Equal(["ЛАТТЕ", "+ сироп"], stickers[compound.Id].Markup.Elements("cut").Select(e => e.Value));

            // The same kitchen order object is not added again, but it fires the change event once
            // more. Its three Латте items already have stickers and are logged as skipped, so the
            // printer still holds four.
            run.Host.ChangeKitchenOrder(kitchenOrder);
            PluginRun.WaitUntil(() => run.Host.LogLines.Count(line => line.Contains("is skip")) == 3);
            // WaitUntil gives up silently, so the count of skips is asserted here.
            Assert.Equal(3, run.Host.LogLines.Count(line => line.Contains("is skip")));
            Assert.Equal(4, run.Host.StickerPrinter.Printed.Count);
        }

        [Fact]
        public void AFailedLoadOfTheGroupsIsTriedAgainOnTheNextOrder()
        {
            using var run = new PluginRun();
            var terminalsGroup = run.Host.TerminalsGroup;
            // Without a terminals group, the product groups cannot be loaded. The configuration is
            // saved unchanged, and the next kitchen order is expected to log the failed load.
            run.Host.TerminalsGroup = null;
            var configurationService = run.Resolve<Plugin.Sdk.Services.ConfigurationService<Models.PluginConfiguration>>();
            configurationService.Save(configurationService.Get());
            run.SendToKitchen(Delivery with { Id = Guid.NewGuid() }, new ProductItem(run.Latte, []));
            PluginRun.WaitUntil(() => run.Logged("Ошибка при выполнении метода GetProductGroups"));

            // Once the group is back, the next order is expected to load the groups and print. The
            // first Латте item, sent while loading failed, gets no sticker, so the printer holds
            // exactly one.
            run.Host.TerminalsGroup = terminalsGroup;
            var latte = new ProductItem(run.Latte, []);
            run.SendToKitchen(Delivery with { Id = Guid.NewGuid() }, latte);
            PluginRun.WaitUntil(() => run.Host.StickerPrinter.Printed.Count == 1);
            Assert.EndsWith(latte.Id.ToString(), Qr(run.Host.StickerPrinter.Printed.Single()));
        }

        [Fact]
        public void AScannedStickerMarksItsItemCookedAndPushesToTheGuest()
        {
            using var run = new PluginRun();
            var latte = new ProductItem(run.Latte, []);
            var other = new ProductItem(run.Latte, []);
            var next = new ProductItem(run.Latte, []);
            var kitchenOrder = run.SendToKitchen(Delivery with { Id = Guid.NewGuid() }, latte, other, next);
            PluginRun.WaitUntil(() => run.Host.StickerPrinter.Printed.Count == 3);
            var sticker = run.Host.StickerPrinter.Printed.Select(Qr).Single(qr => qr.EndsWith(latte.Id.ToString()));

            // The first two scans must change nothing: one text carries no ids, and the other
            // points at a kitchen order that does not exist.
            run.Scan(run.Config.SerialPortName, "no ids here");
            Thread.Sleep(700);
            run.Scan(run.Config.SerialPortName, sticker.Replace(kitchenOrder.Id.ToString(), Guid.NewGuid().ToString()));
            Thread.Sleep(700);
            // The last two scans go back to back with no pause. Both items are expected to
            // complete, which gives exactly two createMessage calls.
            run.Scan(run.Config.SerialPortName, sticker);
            run.Scan(run.Config.SerialPortName, run.Host.StickerPrinter.Printed.Select(Qr).Single(qr => qr.EndsWith(next.Id.ToString())));

            PluginRun.WaitUntil(() => run.Push.Received.Count(r => r.Method == "createMessage") == 2);
            Assert.Equal(KitchenOrderItemProcessingStatus.ProcessingComplete, next.ProcessingStatus);
            // Both pushes carry the same text: the title holds the order number and the content
            // holds the product name.
            var notification = run.Push.Received.First(r => r.Method == "createMessage").Request["notifications"].Single();
            Assert.Equal("79990001122", notification["users"].Single());
            Assert.Equal("Заказ: 12", notification["title"]["ru"]);
            Assert.Equal("Ваш заказ «Латте» готов, можно забирать!", notification["content"]["ru"]);
            Assert.Equal(KitchenOrderItemProcessingStatus.ProcessingComplete, latte.ProcessingStatus);
            // The item that was never scanned keeps its Idle status.
            Assert.Equal(KitchenOrderItemProcessingStatus.Idle, other.ProcessingStatus);
        }

        [Fact]
        public void SavedSettingsReconnectTheScannerToTheNewPort()
        {
            using var run = new PluginRun();
            var latte = new ProductItem(run.Latte, []);
            run.SendToKitchen(Delivery with { Id = Guid.NewGuid() }, latte);
            PluginRun.WaitUntil(() => run.Host.StickerPrinter.Printed.Count == 1);

            var newPort = run.OpenScanner("scanner2");
            var configurationService = run.Resolve<Plugin.Sdk.Services.ConfigurationService<Models.PluginConfiguration>>();
            // Saving a new port is expected to reconnect the scanner without a restart. The log
            // line confirms the new connection before the test scans on it.
            configurationService.Save(configurationService.Get() with { SerialPortName = newPort });
            PluginRun.WaitUntil(() => run.Logged($"Connect to [\"{newPort}\"] port is success"));

            run.Scan(newPort, Qr(run.Host.StickerPrinter.Printed.Single()));
            PluginRun.WaitUntil(() => latte.ProcessingStatus == KitchenOrderItemProcessingStatus.ProcessingComplete);
            Assert.Equal(KitchenOrderItemProcessingStatus.ProcessingComplete, latte.ProcessingStatus);
        }

        [Fact]
        public void PublicCallsSendTheEventAndServeTheItem()
        {
            using var run = new PluginRun();
            var latte = new ProductItem(run.Latte, []);
            var kitchenOrder = run.SendToKitchen(Delivery with { Id = Guid.NewGuid() }, latte);

            // ItemToServed takes the item straight to Served through the host's status change.
            Assert.True(run.Resolve<IKitchenOrderService>().ItemToServed(kitchenOrder, latte));
            Assert.Equal(KitchenOrderItemProcessingStatus.Served, latte.ProcessingStatus);

            // SendEvent posts a postEvent request with the phone as userId and the product name
            // under the drink attribute.
            run.Resolve<IPushWooshService>().SendEvent("79990001122", "Латте").Wait();
            var sent = run.Push.Received.Single(r => r.Method == "postEvent").Request;
            Assert.Equal("79990001122", sent["userId"]);
            Assert.Equal("Латте", sent["attributes"].Single()["drink"]);
        }
    
        [Fact]
        public void WithoutADeliveryPhoneThePushGoesToTheCheckinPhone()
        {
            using var run = new PluginRun();
            // Check-in data in JSON, stored under the order's CheckinData key. Its user_phone is
            // the recipient to fall back on.
            var checkin = "{\"data\":{\"user_phone\":\"79995550000\",\"last_name\":\"Иван\"}}";
            // One order is not a delivery, and the other is a delivery whose client has no phones.
            // Both must push to the check-in phone.
            foreach (var order in new Order[] { new(Guid.NewGuid(), 13), new DeliveryOrder(Guid.NewGuid(), 14, new Client("Пётр", [])) })
            {
                var item = new ProductItem(run.Latte, []);
                var kitchenOrder = new KitchenOrder(order.Id, [item]);
                // The order and kitchen order go straight into the host lists without the change
                // event, so no sticker is printed. The scan text is built by hand with only the
                // orderId and positionId parameters.
                run.Host.Orders.Add(order);
                run.Host.KitchenOrders.Add(kitchenOrder);
                run.Host.SetOrderExternalData(order, "CheckinData", checkin);

                run.Scan(run.Config.SerialPortName, $"x?orderId={kitchenOrder.Id}&positionId={item.Id}");
                // Waiting for each push before the next order keeps them in the order 13, then 14,
                // for the assertions below.
                PluginRun.WaitUntil(() => run.Push.Received.Any(r => r.Request.ToString().Contains($"Заказ: {order.Number}")));
            }

            var sent = run.Push.Received.Where(r => r.Method == "createMessage").Select(r => r.Request["notifications"].Single()).ToList();
            Assert.Equal(["Заказ: 13", "Заказ: 14"], sent.Select(n => (string)n["title"]["ru"]));
            Assert.All(sent, n => Assert.Equal("79995550000", n["users"].Single()));
        }

        [Fact]
        public void ConnectionCheckFailsWhenThePushServerRefusesTheKeys()
        {
            // A wrong authorization key makes the connection check fail, and the local server is
            // expected to record no request.
            using var run = new PluginRun(config => config.PushWoosh.AuthorizationKey = "wrong");
            Assert.False(run.Resolve<IPushWooshService>().CheckConnection().Result);
            Assert.Empty(run.Push.Received);
        }
    }
}
