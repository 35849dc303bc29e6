/*
 * Checks app start-up, how scanner broadcasts reach the open scan page, and that each home tile
 * opens its page. Scanner input is simulated with Phone.Barcode, Phone.Rfid and Phone.Broadcast,
 * and the result is read from the scan page's static view model.
 */
using Android.Content;
using Android.Provider;
using Belbeza.Repositories;
using Belbeza.Views;
using Com.Cipherlab.Barcode.Decoder;
using Xunit;

namespace Belbeza.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsLoginPageWithTheDeviceAndroidId()
        {
            Phone.Start();
            string androidId = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
            // The Android ID is sixteen lowercase hex digits, and the HTTP client uses it
            // unchanged as the hardware id.
            Assert.Matches("^[0-9a-f]{16}$", androidId);
            Assert.Equal(androidId, HttpApiClient.hardwareId);
            Assert.IsType<LoginPage>(Phone.Run(() => ((NavigationPage)Application.Current.Windows[0].Page).RootPage));
        }

        [Fact]
        public void ScannerBroadcastsReachTheListeningPage()
        {
            Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
            // With keyboard emulation off, barcode data arrives by broadcast and not as typed
            // keys.
            Assert.Equal(KeyboardEmulationType.None, MainActivity.barcodeRM.OutputConfiguration.EnableKeyboardEmulation);

            Phone.Barcode("startbarcode1\n");
            Phone.Rfid("E2000001ABC001", -42);
            List<string> codes = Phone.Run(() => ScanTagPage.viewModel.TagDataList.Select(t => t.ScanCode).ToList());
            // The trailing newline is trimmed and the code is upper-cased, so "startbarcode1\n"
            // becomes "STARTBARCODE1".
            Assert.Contains("STARTBARCODE1", codes);
            Assert.Contains("E2000001ABC001", codes);

            Phone.Broadcast(new Intent("com.cipherlab.barcodebaseapi.SOFTTRIGGER_DATA"));
            // A soft-trigger broadcast with no data adds no row.
            Assert.Equal(codes.Count, Phone.Run(() => ScanTagPage.viewModel.TagDataList.Count));
        }

        [Fact]
        public void HomeTilesOpenTheirPagesAndLogOutReturnsToLogin()
        {
            HomePage home = Phone.LoginHome();
            foreach ((string tile, Type page) in new[] { ("btnReceive_Tapped", typeof(TestTagPage)), ("btnCoreCapture_Tapped", typeof(CoreTagPage)),
                ("btnSettings_Tapped", typeof(SettingsPage)), ("btnSearchTag_Tapped", typeof(ScanTagPage)) })
            {
                Phone.Call(home, tile);
                Phone.Until(() => Phone.Page.GetType() == page);
                Phone.Back();
                // Back returns to the same HomePage instance, not to a new one.
                Assert.Same(home, Phone.Page);
            }
            Phone.Call(home, "btnLogout_Tapped");
            Phone.Until(() => Phone.Page is LoginPage);
        }
    }
}
