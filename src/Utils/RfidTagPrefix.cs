using System.Collections.Generic;
using Microsoft.Maui.Storage;

namespace Belbeza.Utils
{
    /// <summary>
    /// A bale tag prefix: tag ids start with the Code of their bale type.
    /// One prefix is the default; it is given to ids typed without a prefix and kept in Preferences.
    /// </summary>
    public class RfidTagPrefix
    {
        private const string DefaultPrefixKey = "rfidDefaultTagPrefix";

        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }

        public static List<RfidTagPrefix> rfidPrefixList = new List<RfidTagPrefix>
        {
            new RfidTagPrefix { Code = "E2000001", Name = "Wool" },
            new RfidTagPrefix { Code = "E2000002", Name = "Cotton" }
        };

        public static RfidTagPrefix defaultRfidTagPrefix;

        /// <summary>
        /// Restores the default prefix saved in Preferences (the first one when none is saved).
        /// </summary>
        static RfidTagPrefix()
        {
            string code = Preferences.Default.Get(DefaultPrefixKey, rfidPrefixList[0].Code);
            RfidTagPrefix prefix = rfidPrefixList.Find(p => p.Code == code) ?? rfidPrefixList[0];
            prefix.IsDefault = true;
            defaultRfidTagPrefix = prefix;
        }

        /// <summary>
        /// "code - name", followed by " (default)" for the default prefix.
        /// </summary>
        public override string ToString()
        {
            return Code + " - " + Name + (IsDefault ? " (default)" : "");
        }

        /// <summary>
        /// The prefix whose Code the scan code starts with, else null.
        /// </summary>
        public static RfidTagPrefix findPrefixByScanCode(string scanCode)
        {
            if (scanCode == null) return null;
            foreach (RfidTagPrefix prefix in rfidPrefixList)
            {
                if (scanCode.StartsWith(prefix.Code, System.StringComparison.Ordinal))
                    return prefix;
            }
            return null;
        }

        public static int getIndexOfDefaultPrefix()
        {
            return rfidPrefixList.IndexOf(defaultRfidTagPrefix);
        }

        /// <summary>
        /// Makes the prefix the default and keeps its code in Preferences (the caller moves the IsDefault flags).
        /// </summary>
        public static void changeDefaultPrefix(RfidTagPrefix prefix)
        {
            defaultRfidTagPrefix = prefix;
            Preferences.Default.Set(DefaultPrefixKey, prefix.Code);
        }
    }
}
