using System.Collections.Generic;
using System.Linq;
using Belbeza.Models;

namespace Belbeza.Utils
{
    /// <summary>
    /// Stored rows of the bale scan page, one per full scan code.
    /// </summary>
    public static class ScanTagDataDb
    {
        public static ScanTagData addScannedTagData(string scanCode, double rssi)
        {
            return TagDatabase.insert(new ScanTagData(scanCode, rssi));
        }

        public static bool scanCodeExists(string scanCode)
        {
            return findTagDataByScanCode(scanCode) != null;
        }

        public static ScanTagData findTagDataByScanCode(string scanCode)
        {
            return TagDatabase.query<ScanTagData>("select * from ScanTagData where ScanCode = ?", scanCode).FirstOrDefault();
        }

        /// <summary>
        /// Codes not looked up on the server yet (status 0).
        /// </summary>
        public static List<string> getNotFetchedTagCodeList()
        {
            lock (TagDatabase.dbLock)
            {
                return TagDatabase.connection.QueryScalars<string>("select ScanCode from ScanTagData where Status = ? order by rowid", ScanTagData.Status_NotFetched);
            }
        }

        /// <summary>
        /// Stores the server record and marks the tag as existing.
        /// </summary>
        public static void updateBaleData(string scanCode, string jsonData)
        {
            TagDatabase.execute("update ScanTagData set JsonData = ?, Status = ? where ScanCode = ?", jsonData, ScanTagData.Status_Valid, scanCode);
        }

        public static void updateStatus(string scanCode, int status)
        {
            TagDatabase.execute("update ScanTagData set Status = ? where ScanCode = ?", status, scanCode);
        }

        public static void deleteAllTags()
        {
            TagDatabase.execute("delete from ScanTagData");
        }

        /// <summary>
        /// Rows in scan order that pass matchFilter.
        /// </summary>
        public static List<ScanTagData> searchScanTagDataByFilter(string tagIdPattern, string prefix)
        {
            return TagDatabase.query<ScanTagData>("select * from ScanTagData order by rowid")
                .Where(tag => tag.matchFilter(tagIdPattern, prefix)).ToList();
        }
    }
}
