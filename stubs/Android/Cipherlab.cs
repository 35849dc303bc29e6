// Stand-in for the CipherLab barcode and RFID SDK of the handheld: the reader services announce
// SERVICE_CONNECTED by broadcast once the activity has registered its receivers; scans reach the app as
// broadcasts sent through Android.App.Application.Context. Only the members the app calls.
using Android.Content;

namespace Com.Cipherlab.Barcode.Decoder
{
    public enum KeyboardEmulationType { None, InputMethod }
}

namespace Com.Cipherlab.Barcode.Decoderparams
{
    public class ReaderOutputConfiguration
    {
        public Com.Cipherlab.Barcode.Decoder.KeyboardEmulationType EnableKeyboardEmulation { get; set; } =
            Com.Cipherlab.Barcode.Decoder.KeyboardEmulationType.InputMethod;
    }
}

namespace Com.Cipherlab.Barcode
{
    public class ReaderManager
    {
        /// <summary>The output settings the reader works with.</summary>
        public Decoderparams.ReaderOutputConfiguration OutputConfiguration { get; private set; } = new Decoderparams.ReaderOutputConfiguration();

        public static ReaderManager InitInstance(Context context)
        {
            context.SendBroadcast(new Intent("com.cipherlab.barcodebaseapi.SERVICE_CONNECTED"));
            return new ReaderManager();
        }

        public int Set_ReaderOutputConfiguration(Decoderparams.ReaderOutputConfiguration configuration)
        {
            OutputConfiguration = configuration;
            return 0;
        }

        public void Release()
        {
        }
    }
}

namespace Com.Cipherlab.Rfid
{
    public class NotificationParams
    {
    }
}

namespace Com.Cipherlab.Rfidapi
{
    public class RfidManager
    {
        /// <summary>The Tx power level last applied to the reader.</summary>
        public int TxPower { get; private set; }

        public static RfidManager InitInstance(Context context)
        {
            context.SendBroadcast(new Intent("com.cipherlab.rfidservice.SERVICE_CONNECTED"));
            return new RfidManager();
        }

        public int GetNotification(Com.Cipherlab.Rfid.NotificationParams param) => 0;

        public int SetTxPower(int level)
        {
            TxPower = level;
            return 0;
        }

        public void Release()
        {
        }
    }
}
