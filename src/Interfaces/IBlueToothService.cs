/*
 * Contract for listing Bluetooth device names and printing text to one by name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belbeza.Interfaces
{
    public interface IBlueToothService
    {
        IList<string> GetDeviceList();
        Task Print(string deviceName, string text);
    }
}
