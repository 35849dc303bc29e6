/*
 * Covers merging of validation errors, saved settings and RFID power levels, and the prefix and
 * tag id filters. The settings tests change the global pickers and power sliders through the UI,
 * then restore them in a finally block, so the other tests find the same reader, prefix and power
 * settings. The restore runs PickSettings(0, 0, 1) and SaveLevels(27, 15).
 */
using Belbeza.Repository.Exceptions;
using Belbeza.Utils;
using Belbeza.Views;
using Xunit;

namespace Belbeza.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Opens a fresh settings page and sets all three pickers by index in one call on the UI
        /// thread.
        /// </summary>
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
        public void MergedValidationErrorsKeepOnePerProperty()
        {
            ValidationErrorException first = new ValidationErrorException(), second = new ValidationErrorException();
            first.AddValidationError("Name", "required");
            second.AddValidationError("Name", "too long");
            second.AddValidationError("Code", "required");
            // When merging, the first message for a property wins: Name keeps "required" and drops
            // "too long", and Code is added after it.
            first.Add(second);
            Assert.Equal(new[] { ("Name", "required"), ("Code", "required") }, first.GetValidationErrors().Select(e => (e.propertyName, e.errorMessage)));
        }

        [Fact]
        public void SettingsAreKeptAndTheDefaultPrefixIsGivenToTypedIds()
        {
            try
            {
                // Database 1, the second prefix and reader index 0, which the checks below show is
                // "None".
                PickSettings(1, 1, 0);
                SettingsPage page = Phone.Open<SettingsPage>("btnSettings_Tapped");
                Phone.Run(() =>
                {
                    Assert.Equal(1, Phone.Get<Picker>(page, "cbxDatabase").SelectedIndex);
                    Picker prefixes = Phone.Get<Picker>(page, "cbxPrefixList");
                    Assert.Equal(1, prefixes.SelectedIndex);
                    Assert.Equal(new[] { "E2000001 - Wool", "E2000002 - Cotton (default)" }, prefixes.Items);
                    Assert.Equal("None", Phone.Get<Picker>(page, "cbxRfidReaderList").SelectedItem);
                    // With no reader chosen, the reader configuration button is disabled.
                    Assert.False(Phone.Get<Button>(page, "btnRfidConfig").IsEnabled);
                });

                ScanTagPage scan = Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
                Phone.Run(() => Phone.Get<Entry>(scan, "txtManualRFID").Text = "77a001");
                Phone.Call(scan, "bntCheckData_Clicked");
                // The typed "77a001" is upper-cased and given the chosen default prefix E2000002,
                // which gives E200000277A001.
                Assert.NotNull(Phone.Run(() => ScanTagDataDb.findTagDataByScanCode("E200000277A001")));
            }
            finally
            {
                // Reader index 1 and prefix index 0 are put back; the asserts after the block
                // confirm CipherLab and E2000001.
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

        /// <summary>
        /// Saving returns to the settings page, and the wait makes sure the save has finished
        /// before the next step.
        /// </summary>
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
                // Each scan page applies its own saved level when it opens: 20 for tag search and
                // 8 for core capture.
                Assert.Equal(20, MainActivity.rfidRM.TxPower);
                Phone.Open<CoreTagPage>("btnCoreCapture_Tapped");
                Assert.Equal(8, MainActivity.rfidRM.TxPower);
            }
            finally
            {
                // Writes 27 and 15 back, whatever happened in the try block.
                SaveLevels(27, 15);
            }
        }

        [Fact]
        public void PrefixAndTagIdFilterRules()
        {
            // An empty filter prefix matches any code.
            Assert.True(Models.BaleData.matchFilterPrefix("E2000001", ""));
            Assert.False(Models.BaleData.matchFilterPrefix("E2000001", "E2000002"));

            Assert.True(Models.BaleData.matchFilterTagIdPattern("ABC123", "*"));
            // Without a wildcard the pattern must match the whole id, so "123" does not match
            // "ABC123", while "*C1*" matches anywhere and "*ABC" needs the id to end in ABC.
            Assert.False(Models.BaleData.matchFilterTagIdPattern("ABC123", "123"));
            Assert.True(Models.BaleData.matchFilterTagIdPattern("ABC123", "*C1*"));
            Assert.False(Models.BaleData.matchFilterTagIdPattern("ABC123", "*ABC"));
        }
    }
}
