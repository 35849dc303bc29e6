/*
 * Defines a callback for receiving a scanned barcode as a string.
 */
namespace Belbeza.Interfaces
{
    public interface BarcodeScanningDeviceListener
    {
        void OnBarcodeScan(string barcode);
    }
}
