/*
 * The launcher activity that bridges the handheld's barcode scanner and UHF RFID reader services
 * into shared code. OnCreate creates a manager for each service and registers a broadcast receiver
 * filtered to that service's actions. OnDestroy unregisters both receivers and releases both
 * managers. Barcode broadcasts are cleaned and handed to App.OnBarcodeScan, and tag broadcasts are
 * packed into RfidTagData for App.OnRfidTagRead. The managers are static so the nested receivers
 * can reach them.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Com.Cipherlab.Barcode;
using Com.Cipherlab.Barcode.Decoder;
using Com.Cipherlab.Barcode.Decoderparams;
using Com.Cipherlab.Rfid;
using Com.Cipherlab.Rfidapi;
using Belbeza.Utils;

namespace Belbeza
{
    /// <summary>
    /// The screen is locked to portrait. The listed configuration changes are handled without
    /// recreating the activity, so the receivers and managers are not rebuilt when they occur.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : MauiAppCompatActivity
    {
        //Open Barcode
        public static ReaderManager barcodeRM = null;
        /// <summary>
        /// Kept as a field so OnDestroy can unregister the same receiver instance that OnCreate
        /// registered.
        /// </summary>
        private BarcodeDataReceiver barcodeDataReceiver = null;

        //Open RFID UHF
        public static RfidManager rfidRM = null;
        private RfidDataReceiver rfidDataReceiver = null;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // One try block covers both devices, so a failure during barcode setup also skips RFID
            // setup and only shows a toast.
            try
            {
                IntentFilter barcodeIntentFilter = new IntentFilter();
                barcodeIntentFilter.AddAction("com.cipherlab.barcodebaseapi.SERVICE_CONNECTED");
                barcodeIntentFilter.AddAction("com.cipherlab.barcodebaseapi.SOFTTRIGGER_DATA");
                barcodeIntentFilter.AddAction("com.cipherlab.barcodebaseapi.PASS_DATA_2_APP");

                // The manager is created before its receiver is registered, so barcodeRM already
                // exists when the SERVICE_CONNECTED broadcast makes the receiver call into it.
                barcodeRM = ReaderManager.InitInstance(this);
                barcodeDataReceiver = new BarcodeDataReceiver();
                RegisterReceiver(barcodeDataReceiver, barcodeIntentFilter);

                IntentFilter rfidIntentFilter = new IntentFilter();
                rfidIntentFilter.AddAction("com.cipherlab.rfidservice.SERVICE_CONNECTED");
                rfidIntentFilter.AddAction("com.cipherlab.rfidservice.SERVICE_TAG_DATA");

                //Open RFID UHF
                rfidRM = RfidManager.InitInstance(this);
                rfidDataReceiver = new RfidDataReceiver();
                RegisterReceiver(rfidDataReceiver, rfidIntentFilter);


            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "Scanner or RFID reader not started: " + ex.Message, ToastLength.Long).Show();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Teardown follows the same order as OnCreate. Any exception stops the remaining steps
            // and is ignored.
            try
            {
                UnregisterReceiver(barcodeDataReceiver);
                barcodeRM.Release();

                UnregisterReceiver(rfidDataReceiver); //Open RFID UHF
                rfidRM.Release(); //Open RFID UHF
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Native calls from managed Class ex Maui
        /// </summary>
        public static void SoftScanTrigger()
        {
            //No need to call, it used by softtrigger button on toolbar.
        }

        /// <summary>
        /// Handles the three barcode actions registered in OnCreate: service connected,
        /// soft-trigger data, and data passed to the app.
        /// </summary>
        private class BarcodeDataReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                // When the service connects, keyboard emulation is switched off on the reader
                // output configuration, before any scan data is handled.
                if (intent.Action == "com.cipherlab.barcodebaseapi.SERVICE_CONNECTED")
                {
                    ReaderOutputConfiguration readerOutputConfiguration = new ReaderOutputConfiguration();
                    readerOutputConfiguration.EnableKeyboardEmulation = KeyboardEmulationType.None;
                    barcodeRM.Set_ReaderOutputConfiguration(readerOutputConfiguration);
                }
                else if (intent.Action == "com.cipherlab.barcodebaseapi.SOFTTRIGGER_DATA")
                {

                    var softbarcode = intent.GetStringExtra("Decoder_Data");
                    // A missing Decoder_Data extra becomes an empty string, newlines are removed,
                    // and only a non-empty result is forwarded. For example, "ABC123\n" is sent as
                    // "ABC123", and "\n" alone is dropped.
                    softbarcode = softbarcode == null ? string.Empty : softbarcode;
                    softbarcode = softbarcode.Replace("\n", "");
                    if (!Tools.isEmpty(softbarcode))
                    {
                        App.OnBarcodeScan(softbarcode);
                    }
                }
                else
                {
                    // Given the filter, the only other action that reaches this branch is
                    // PASS_DATA_2_APP. It gets the same cleaning as soft-trigger data.
                    var barcode = intent.GetStringExtra("Decoder_Data");
                    barcode = barcode == null ? string.Empty : barcode;
                    barcode = barcode.Replace("\n", "");

                    if (!Tools.isEmpty(barcode))
                    {
                        App.OnBarcodeScan(barcode);
                    }
                }
            }
        }

        //Open RFID UHF

        private class RfidDataReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Reacts to tag data and service connection. Any other action is ignored.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == "com.cipherlab.rfidservice.SERVICE_TAG_DATA")
                {
                    // Missing extras fall back to -1 for type and response, 0 for RSSI and the
                    // three lengths, and null for the string fields.
                    int type = intent.GetIntExtra("type", -1);
                    int response = intent.GetIntExtra("response", -1);
                    double rssi = intent.GetDoubleExtra("rssi", 0d);
                    string PC = intent.GetStringExtra("PC");
                    string EPC = intent.GetStringExtra("EPC");
                    string TID = intent.GetStringExtra("TID");
                    string ReadData = intent.GetStringExtra("ReadData");
                    int EPC_Length = intent.GetIntExtra("EPC_length", 0);
                    int TID_Length = intent.GetIntExtra("TID_length", 0);
                    int Readdata_Length = intent.GetIntExtra("ReadData_length", 0);
                    // A new RfidTagData is built for every tag broadcast and passed on whether or
                    // not a listener is set. App drops it when none is set.
                    App.OnRfidTagRead(new RfidTagData(type, response, rssi, PC, EPC, TID, ReadData, EPC_Length, TID_Length, Readdata_Length));
                }
                else if (intent.Action == "com.cipherlab.rfidservice.SERVICE_CONNECTED")
                {
                    // On connect, the reader's notification settings are requested into a new
                    // NotificationParams object.
                    NotificationParams param = new NotificationParams();
                    rfidRM.GetNotification(param);
                }
            }
        }
    }
}
