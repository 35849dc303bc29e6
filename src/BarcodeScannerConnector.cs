/*
 * Passes a software scan trigger through two static calls to MainActivity.SoftScanTrigger. No
 * scanner state is kept here.
 */
using Belbeza.Interfaces;
using Android.Content;
using Com.Cipherlab.Barcode;
using Com.Cipherlab.Barcode.Decoderparams;

namespace Belbeza
{
    public class BarcodeScannerConnector
    {

        public static void SoftScanTrigger()
        {
            SoftScanTriggerNative();
        }

        public static void SoftScanTriggerNative()
        {
            MainActivity.SoftScanTrigger();
        }
    }
}
