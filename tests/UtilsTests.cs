using Belbeza.Utils;
using Belbeza.Views;
using Xunit;

namespace Belbeza.Tests
{
    public class UtilsTests
    {
        private static void PickSettings(int database, int prefix, int reader)
        {
            SettingsPage page = Phone.Open<SettingsPage>("btnSettings_Tapped");
            Phone.Run(() =>
            {
                Phone.Get<Picker>(page, "cbxDatabase").SelectedIndex = database;
                Phone.Get<Picker>(page, "cbxPrefixList").SelectedIndex = prefix;
                Phone.Get<Picker>(page, "cbxRfidReaderList").SelectedIndex = reader;
            });
        }

        [Fact]
        public void SettingsAreKeptAndTheDefaultPrefixIsGivenToTypedIds()
        {
            try
            {
                PickSettings(1, 1, 0);
                SettingsPage page = Phone.Open<SettingsPage>("btnSettings_Tapped");
                Phone.Run(() =>
                {
                    Assert.Equal(1, Phone.Get<Picker>(page, "cbxDatabase").SelectedIndex);
                    Picker prefixes = Phone.Get<Picker>(page, "cbxPrefixList");
                    Assert.Equal(1, prefixes.SelectedIndex);
                    Assert.Equal(new[] { "E2000001 - Wool", "E2000002 - Cotton (default)" }, prefixes.Items);
                    Assert.Equal("None", Phone.Get<Picker>(page, "cbxRfidReaderList").SelectedItem);
                    Assert.False(Phone.Get<Button>(page, "btnRfidConfig").IsEnabled);
                });

                ScanTagPage scan = Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
                Phone.Run(() => Phone.Get<Entry>(scan, "txtManualRFID").Text = "77a001");
                Phone.Call(scan, "bntCheckData_Clicked");
                Assert.NotNull(Phone.Run(() => ScanTagDataDb.findTagDataByScanCode("E200000277A001")));
            }
            finally
            {
                PickSettings(0, 0, 1);
            }
            Assert.Equal("CipherLab", RfidReaderUtils.rfidReaderType);
            Assert.Equal("E2000001", RfidTagPrefix.defaultRfidTagPrefix.Code);
        }

        private static SettingsRfidCipherlabPage OpenCipherlabConfig()
        {
            Phone.Call(Phone.Open<SettingsPage>("btnSettings_Tapped"), "btnRfidConfig_Clicked");
            Phone.Until(() => Phone.Page is SettingsRfidCipherlabPage);
            return (SettingsRfidCipherlabPage)Phone.Page;
        }

        private static void SaveLevels(int search, int core)
        {
            SettingsRfidCipherlabPage page = OpenCipherlabConfig();
            Phone.Run(() =>
            {
                Phone.Get<SliderTextView>(page, "sldSearchTagPower").Value = search;
                Phone.Get<SliderTextView>(page, "sldCoreTagPower").Value = core;
            });
            Phone.Call(page, "btnSave_Clicked");
            Phone.Until(() => Phone.Page is SettingsPage);
        }

        [Fact]
        public void CipherlabPowerLevelsAreKeptAndAppliedByTheScanPages()
        {
            try
            {
                SaveLevels(20, 8);
                SettingsRfidCipherlabPage page = OpenCipherlabConfig();
                Assert.Equal(20, Phone.Run(() => Phone.Get<SliderTextView>(page, "sldSearchTagPower").Value));
                Assert.Equal(8, Phone.Run(() => Phone.Get<SliderTextView>(page, "sldCoreTagPower").Value));

                Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
                Assert.Equal(20, MainActivity.rfidRM.TxPower);
                Phone.Open<CoreTagPage>("btnCoreCapture_Tapped");
                Assert.Equal(8, MainActivity.rfidRM.TxPower);
            }
            finally
            {
                SaveLevels(27, 15);
            }
        }

        [Fact]
        public void PrefixAndTagIdFilterRules()
        {
            Phone.Start();
            Assert.Equal("Wool", RfidTagPrefix.findPrefixByScanCode("E2000001ABC").Name);
            Assert.Equal("Cotton", RfidTagPrefix.findPrefixByScanCode("E2000002").Name);
            foreach (string code in new[] { "E200000", "e2000001abc", "X2000001", "", null })
            {
                Assert.Null(RfidTagPrefix.findPrefixByScanCode(code));
            }

            Assert.True(Models.BaleData.matchFilterPrefix("E2000001", ""));
            Assert.True(Models.BaleData.matchFilterPrefix("", null));
            Assert.True(Models.BaleData.matchFilterPrefix("E2000001", "E2000001"));
            Assert.False(Models.BaleData.matchFilterPrefix("E2000001", "E2000002"));
            Assert.False(Models.BaleData.matchFilterPrefix("", "E2000001"));

            foreach (string pattern in new[] { null, "", "*", "**", "AB", "ABC123", "*123", "*C1*", "*ABC123*" })
            {
                Assert.True(Models.BaleData.matchFilterTagIdPattern("ABC123", pattern), pattern);
            }
            foreach (string pattern in new[] { "123", "abc", "*ABC", "*X*", "AB*" })
            {
                Assert.False(Models.BaleData.matchFilterTagIdPattern("ABC123", pattern), pattern);
            }
        }

        [Fact]
        public void ToolsParseGoodAndBadText()
        {
            Assert.Equal(42, Tools.toInt("42"));
            Assert.Equal(-3, Tools.toInt(" -3 "));
            foreach (string bad in new[] { null, "", "abc", "4.5", "99999999999" })
            {
                Assert.Equal(0, Tools.toInt(bad));
            }

            Assert.True(Tools.toBoolean("TRUE"));
            Assert.False(Tools.toBoolean("yes"));
            Assert.False(Tools.toBoolean(null));
            Assert.True(Tools.toBoolean("yes", true));
            Assert.True(Tools.toBoolean(null, true));
            Assert.False(Tools.toBoolean("false", true));
            Assert.True(Tools.toBoolean(Tools.toString(true), false));

            const string format = "yyyy-MM-ddTHH:mm:ss";
            Assert.Equal(new DateTime(2024, 5, 6, 17, 8, 9), Tools.toDateTime("2024-05-06T17:08:09", format));
            foreach (string bad in new[] { null, "2024-05-06 17:08:09", "2024-13-06T17:08:09", "now" })
            {
                Assert.Equal(DateTime.MinValue, Tools.toDateTime(bad, format));
            }

            List<string> list = new List<string> { "BZ01 - Belbeza", "BZ02 - Belbeza Test", "BZ03" };
            Assert.Equal("BZ02", Tools.getKeyOfText(list[1]));
            Assert.Equal("BZ03", Tools.getKeyOfText(list[2]));
            Assert.Equal("", Tools.getKeyOfText(null));
            Assert.Equal(1, Tools.findIndexOfKeyInList("BZ02", list));
            Assert.Equal(2, Tools.findIndexOfKeyInList("BZ03", list));
            foreach (string key in new[] { "BZ0", "Belbeza", "", null })
            {
                Assert.Equal(-1, Tools.findIndexOfKeyInList(key, list));
            }
        }
    }
}
