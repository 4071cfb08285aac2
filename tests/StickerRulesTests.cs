/*
 * Checks the Document extensions that build sticker title and modifier lines, and the parsing of
 * scanned links into Guid attributes.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Plugin.App.Extensions;
using Resto.Front.Api.Data.Print;
using Xunit;

namespace Plugin.App.Tests
{
    public class StickerRulesTests
    {
        /// <summary>
        /// Gathers the text of every cut element in document order.
        /// </summary>
        private static string[] Cuts(Document document) => document.Markup.Descendants("cut").Select(e => e.Value).ToArray();

        [Fact]
        public void TitlePadsTheNumberWithDotsToSixteenCharacters()
        {
            var document = new Document { Markup = new XElement("doc") };
            document.AddTitle(12, "Guest");
            document.AddTitle(123, "Константинопольс");
            document.AddTitle(7, null);
            // "12", nine dots and "GUEST" make sixteen characters. The longer name still gets one
            // dot and is not shortened, and a null name leaves the number alone.
            Assert.Equal(["12.........GUEST", "123.КОНСТАНТИНОПОЛЬС", "7"], Cuts(document));
        }

        [Fact]
        public void ModifiersSplitAfterTwentyOneCharacters()
        {
            var document = new Document { Markup = new XElement("doc") };
            document.AddModificator(["Сироп", "Корица", "Молоко овсяное"]);
            document.AddModificator(["Сироп"]);
            // The names are lowercased and joined after "+ ", so the first line is cut at 21
            // characters after "моло". The rest carries on without the prefix.
            Assert.Equal(["+ сироп, корица, моло", "ко овсяное", "+ сироп"], Cuts(document));
        }

        [Fact]
        public void ScanAttributesAreReadAfterTheQuestionMark()
        {
            var orderId = Guid.NewGuid();
            var positionId = Guid.NewGuid();
            var attributes = $"https://web.norvimex.example/main/ru/#Xm?orderId={orderId}&positionId={positionId}".GetScanAttributes();
            Assert.Equal(orderId, attributes["orderId"]);
            Assert.Equal(positionId, attributes["positionId"]);

            Assert.Empty("https://web.norvimex.example/main/ru/#Xm".GetScanAttributes());
            // "12" is not a Guid, so orderId is dropped. A link without "?" yields no attributes.
            Assert.Equal(["positionId"], $"x?orderId=12&positionId={positionId}".GetScanAttributes().Keys);
        }
    }
}
