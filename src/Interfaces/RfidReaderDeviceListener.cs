/*
 * Defines a callback that receives RfidTagData each time a tag is read.
 */
using Belbeza.Utils;

namespace Belbeza.Interfaces
{
    public interface RfidReaderDeviceListener
    {
        void OnRfidTagRead(RfidTagData data);
    }
}
