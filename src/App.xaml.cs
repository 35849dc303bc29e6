/*
 * Starts the app on a login page inside a navigation stack and relays scanner and RFID reads to
 * whatever listeners sit in the two static fields. If no listener is set, a read is silently
 * dropped.
 */
using Belbeza.Repositories;
using Belbeza.Views;

namespace Belbeza
{
    public partial class App : Application
    {

        public static bool TestingMode = true;

        public static Interfaces.BarcodeScanningDeviceListener barcodeScanDeviceListener;
        public static Interfaces.RfidReaderDeviceListener rfidReaderDeviceListener;

        public App()
        {
            InitializeComponent();
            // The device ID is stored before the first page is created, so it is in place when the
            // login page is built.
            HttpApiClient.hardwareId = new DeviceInfo().GetDeviceID();
            MainPage = new NavigationPage(new LoginPage());
        }

        public static void OnBarcodeScan(string barcode)
        {
            if (barcodeScanDeviceListener != null)
            {
                barcodeScanDeviceListener.OnBarcodeScan(barcode);
            }
        }

        public static void OnRfidTagRead(Utils.RfidTagData data)
        {
            if (rfidReaderDeviceListener != null)
            {
                rfidReaderDeviceListener.OnRfidTagRead(data);
            }
        }
    }
}
