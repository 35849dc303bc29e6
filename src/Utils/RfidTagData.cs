/*
 * Holds one tag read as get-only properties that the constructor fills once, so a read cannot
 * change after it is built.
 */
namespace Belbeza.Utils
{
    /// <summary>
    /// One tag read from the RFID reader's broadcast.
    /// </summary>
    public class RfidTagData
    {
        public int Type { get; }
        public int Response { get; }
        public double Data_rssi { get; }
        public string PC { get; }
        public string EPC { get; }
        public string TID { get; }
        public string ReadData { get; }
        public int EPC_Length { get; }
        public int TID_Length { get; }
        public int ReadData_Length { get; }

        /// <summary>
        /// Each argument is stored as given, with nothing checked or derived, so the length fields
        /// come from the caller and need not match the lengths of the EPC, TID or ReadData strings.
        /// </summary>
        public RfidTagData(int type, int response, double rssi, string pc, string epc, string tid, string readData,
            int epcLength, int tidLength, int readDataLength)
        {
            Type = type;
            Response = response;
            Data_rssi = rssi;
            PC = pc;
            EPC = epc;
            TID = tid;
            ReadData = readData;
            EPC_Length = epcLength;
            TID_Length = tidLength;
            ReadData_Length = readDataLength;
        }
    }
}
