/*
 * Helpers that append sticker elements to a print Document's XML markup: key/value pairs, a title
 * with order number and client name, the product name, modifiers and a QR code. Each call appends
 * to the end of Markup, so the call order sets the order on the sticker. Lengths are padded or
 * split to fit narrow sticker lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Resto.Front.Api.Data.Print;

namespace Plugin.App.Extensions
{
    public static class DocumentExtension
    {
        /// <summary>
        /// Adds a two-column line with the key on the left and the value on the right.
        /// </summary>
        public static void AddRowValue(this Document document, string key, string value)
        {
            var left = new XElement("left", key);
            var right = new XElement("right", value);
            document.Markup.Add(new XElement("pair", left, right));
        }

        /// <summary>
        /// Builds one bold line from the order number and the client name joined by dots, after an
        /// np element.
        /// </summary>
        public static void AddTitle(this Document document, int? orderNumber, string clientName)
        {
            var fontOrder = new XElement("f2", new XAttribute("bold", "on"));

            // A null orderNumber interpolates to an empty string.
            string number = $"{orderNumber}" ?? string.Empty;
            string title = string.Empty;
            if (!string.IsNullOrWhiteSpace(clientName))
            {
                // max len is 16
                var padCount = 16 - (number.Length + clientName.Length);
                // Long names still get one dot, e.g. number 123 with a 15-letter name gives 16 -
                // 18 = -2, raised to 1, so the title is 19 characters.
                if (padCount < 1)
                {
                    padCount = 1;
                }

                // E.g. number 12 and name Guest: padCount is 16 - 7 = 9, so "12" is padded with
                // dots to 11 characters and the result is "12.........GUEST", 16 characters after
                // uppercasing.
                title = number.PadRight(number.Length + padCount, '.') + clientName;
            }
            else
            {
                // Without a name the title is just the number, which is empty when orderNumber is
                // null.
                title = $"{orderNumber}";
            }

            // The title is uppercased and placed inside the bold f2 element.
            fontOrder.Add(new XElement("cut", title.ToUpper()));

            document.Markup.Add(new XElement("np"));
            document.Markup.Add(fontOrder);
        }

        /// <summary>
        /// Names with modifiers, or longer than 40 characters, go into a cut element and all others
        /// into wrap; both are uppercased.
        /// </summary>
        public static Document AddProduct(this Document document, string productName, bool withModificator)
        {
            if (withModificator || productName.Length > 40)
            {
                document.Markup.Add(new XElement("cut", productName.ToUpper()));
            }
            else
            {
                document.Markup.Add(new XElement("wrap", productName.ToUpper()));
            }

            return document;
        }

        public static void AddModificator(this Document document, ICollection<string> modificators)
        {
            // Modifiers are joined with ", ", prefixed with "+ " and lowercased, then split after
            // 21 characters into at most two lines. All remaining text stays on the second line.
            var mods = string.Join(", ", modificators);

            var tempMods = $"+ {mods}".ToLower();

            // E.g. a 30-character text gives a 21-character first line and a 9-character second
            // line.
            var firstLine = tempMods.Length > 21 ? tempMods.Substring(0, 21) : tempMods;
            var secondLine = tempMods.Length > 21 ? tempMods.Substring(21) : string.Empty;

            document.Markup.Add(new XElement("np"));
            document.Markup.Add(new XElement("cut", firstLine));
            // The second line is added only when text ran past 21 characters; an empty collection
            // still gives the single line "+ ".
            if (!string.IsNullOrWhiteSpace(secondLine))
            {
                document.Markup.Add(new XElement("cut", secondLine));
            }
        }

        /// <summary>
        /// Adds a tiny, centred QR code with medium error correction that encodes value.
        /// </summary>
        public static void AddQrCode(this Document document, string value)
        {
            var code = new XElement("qrcode", new XAttribute("size", "tiny"), new XAttribute("correction", "medium"), new XAttribute("align", "center"), value);

            document.Markup.Add(code);
        }
    }
}
