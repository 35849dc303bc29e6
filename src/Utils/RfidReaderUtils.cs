using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Belbeza.Views;

namespace Belbeza.Utils
{
    /// <summary>
    /// The RFID reader chosen in Settings and the Tx power it reads with on each page.
    /// </summary>
    public static class RfidReaderUtils
    {
        private const string ReaderTypeKey = "rfidReaderType";

        public static List<string> RfidReaderList = new List<string> { "None", "CipherLab" };

        public static string rfidReaderType = "CipherLab";

        /// <summary>
        /// Restores the reader type and the CipherLab power levels from Preferences (after login).
        /// </summary>
        public static void init()
        {
            rfidReaderType = Preferences.Default.Get(ReaderTypeKey, "CipherLab");
            SettingsRfidCipherlabPage.SearchTagPowerLevel = Tools.toInt(Preferences.Default.Get("rfidCipherLabSearchTagPowerLevel", "27"));
            SettingsRfidCipherlabPage.CoreTagPowerLevel = Tools.toInt(Preferences.Default.Get("rfidCipherLabCoreTagPowerLevel", "15"));
        }

        /// <summary>
        /// Keeps the chosen reader type.
        /// </summary>
        public static void createSelectedReader()
        {
            Preferences.Default.Set(ReaderTypeKey, rfidReaderType);
        }

        public static void setReaderToSearchTagMode(Page page)
        {
            setTxPower(SettingsRfidCipherlabPage.SearchTagPowerLevel);
        }

        public static void setReaderToCoreTagMode(Page page)
        {
            setTxPower(SettingsRfidCipherlabPage.CoreTagPowerLevel);
        }

        private static void setTxPower(int level)
        {
            if ("CipherLab".Equals(rfidReaderType) && MainActivity.rfidRM != null)
                MainActivity.rfidRM.SetTxPower(level);
        }
    }
}
