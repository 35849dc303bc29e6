using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;

namespace Belbeza.Utils
{
    /// <summary>
    /// Text, number and network helpers shared by the pages and view models.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// True when the text is null or "".
        /// </summary>
        public static bool isEmpty(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// The text without leading and trailing spaces; "" for null.
        /// </summary>
        public static string trim(string text)
        {
            return text == null ? "" : text.Trim();
        }

        public static string toString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "true" or "false", as toBoolean reads them back.
        /// </summary>
        public static string toString(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// The integer in the text, or 0 when the text is not one.
        /// </summary>
        public static int toInt(string text)
        {
            int value;
            return int.TryParse(trim(text), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// "true" (any case) gives true; anything else gives false.
        /// </summary>
        public static bool toBoolean(string text)
        {
            return toBoolean(text, false);
        }

        /// <summary>
        /// "true" or "false" (any case); defaultValue for any other text.
        /// </summary>
        public static bool toBoolean(string text, bool defaultValue)
        {
            bool value;
            return bool.TryParse(trim(text), out value) ? value : defaultValue;
        }

        /// <summary>
        /// The date and time written in the given format, or DateTime.MinValue when the text does not fit it.
        /// </summary>
        public static DateTime toDateTime(string text, string format)
        {
            DateTime value;
            return DateTime.TryParseExact(trim(text), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out value)
                ? value : DateTime.MinValue;
        }

        /// <summary>
        /// Number of items; 0 for null.
        /// </summary>
        public static int countArray(JArray array)
        {
            return array == null ? 0 : array.Count;
        }

        /// <summary>
        /// Index of the "key - name" entry whose key is the given key, else -1.
        /// </summary>
        public static int findIndexOfKeyInList(string key, IList<string> list)
        {
            if (isEmpty(key) || list == null) return -1;
            for (int i = 0; i < list.Count; i++)
            {
                if (key.Equals(getKeyOfText(list[i])))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The key of a "key - name" entry: the text before " - ", trimmed; the whole text when there is no name.
        /// </summary>
        public static string getKeyOfText(string text)
        {
            text = trim(text);
            int idx = text.IndexOf(" - ", StringComparison.Ordinal);
            return idx < 0 ? text : text.Substring(0, idx).Trim();
        }

        /// <summary>
        /// True when no network is available.
        /// </summary>
        public static bool checkNetworkDisconnected()
        {
            return !NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// True when no network is available; the page then tells the user (the alert is not awaited).
        /// </summary>
        public static bool checkNetworkDisconnected(Page page)
        {
            if (!checkNetworkDisconnected())
                return false;

            if (page != null)
                _ = page.DisplayAlert("Network", "No network connection. Please check the network and try again.", "OK");
            return true;
        }
    }
}
