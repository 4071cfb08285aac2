using System;
using System.Collections.Generic;

namespace Plugin.App.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Reads the Guid pairs of the query the sticker's QR code carries, e.g.
        /// "https://host/main/ru/#Xm?orderId=…&amp;positionId=…". The text after the first '?' is
        /// read, since a '#' may stand before it; a pair whose value is not a Guid is left out.
        /// </summary>
        public static Dictionary<string, Guid> GetScanAttributes(this string scan)
        {
            var attributes = new Dictionary<string, Guid>();
            foreach (var pair in scan.Substring(scan.IndexOf('?') + 1).Split('&'))
            {
                var keyValue = pair.Split('=');
                if (keyValue.Length == 2 && Guid.TryParse(keyValue[1].Trim(), out var value))
                {
                    attributes[keyValue[0].Trim()] = value;
                }
            }

            return attributes;
        }
    }
}
