using System;
using System.Collections.Generic;
using System.Linq;
using Belbeza.Models;
using Belbeza.Views;

namespace Belbeza.Utils
{
    /// <summary>
    /// Stored rows of the core page. QueueOrder numbers the rows without gaps; the two lists follow
    /// the tag id pattern and prefix saved on CoreTagFilterPage.
    /// </summary>
    public static class CoreTagDataDb
    {
        /// <summary>
        /// Stores a new row after the last one in queue order, already queued when autoQueue is on.
        /// </summary>
        public static CoreTagData addScannedTagData(string scanCode, double rssi, bool autoQueue)
        {
            CoreTagData tag = new CoreTagData(scanCode, rssi);
            if (autoQueue)
            {
                tag.QueueTime = DateTime.Now;
                tag.CoreStatus = CoreTagData.CoreStatus_Queued;
            }
            lock (TagDatabase.dbLock)
            {
                tag.QueueOrder = TagDatabase.connection.ExecuteScalar<int>("select ifnull(max(QueueOrder), 0) + 1 from CoreTagData");
                return TagDatabase.insert(tag);
            }
        }

        /// <summary>
        /// Queues the row in the database and in memory (time before stage).
        /// </summary>
        public static void queueOneTag(CoreTagData tag, DateTime time)
        {
            TagDatabase.execute("update CoreTagData set CoreStatus = ?, QueueTime = ? where Id = ?", CoreTagData.CoreStatus_Queued, time, tag.Id);
            tag.QueueTime = time;
            tag.CoreStatus = CoreTagData.CoreStatus_Queued;
        }

        public static void queueAllScannedTags(DateTime time)
        {
            TagDatabase.execute("update CoreTagData set CoreStatus = ?, QueueTime = ? where CoreStatus = ?", CoreTagData.CoreStatus_Queued, time, CoreTagData.CoreStatus_Scanned);
        }

        public static void updateQueueOrder(int id, int queueOrder)
        {
            TagDatabase.execute("update CoreTagData set QueueOrder = ? where Id = ?", queueOrder, id);
        }

        /// <summary>
        /// Deletes the row; the rows after it move up by one.
        /// </summary>
        public static void deleteTagData(CoreTagData tag)
        {
            lock (TagDatabase.dbLock)
            {
                TagDatabase.execute("update CoreTagData set QueueOrder = QueueOrder - 1 where QueueOrder > (select QueueOrder from CoreTagData where Id = ?)", tag.Id);
                TagDatabase.execute("delete from CoreTagData where Id = ?", tag.Id);
            }
        }

        /// <summary>
        /// Rows at the stage, highest queue order first, at most max of those passing the filter.
        /// </summary>
        public static List<CoreTagData> getTagDataListByCoreStatus(int coreStatus, int max)
        {
            return matchFilter(TagDatabase.query<CoreTagData>("select * from CoreTagData where CoreStatus = ? order by QueueOrder desc", coreStatus))
                .Take(max).ToList();
        }

        /// <summary>
        /// Rows not cored yet, in queue order, that pass the filter unless filtered is false.
        /// </summary>
        public static List<CoreTagData> getNotCoredTagDataList(bool filtered = true)
        {
            List<CoreTagData> list = TagDatabase.query<CoreTagData>("select * from CoreTagData where CoreStatus <> ? order by QueueOrder", CoreTagData.CoreStatus_Cored);
            return filtered ? matchFilter(list).ToList() : list;
        }

        public static void updateCoreStatusToSent(int id, DateTime time)
        {
            TagDatabase.execute("update CoreTagData set CoreStatus = ?, SentTime = ? where Id = ?", CoreTagData.CoreStatus_Sent, time, id);
        }

        public static void updateCoreStatusToCored(int id, DateTime time)
        {
            TagDatabase.execute("update CoreTagData set CoreStatus = ?, CoreTime = ? where Id = ?", CoreTagData.CoreStatus_Cored, time, id);
        }

        public static void deleteAllTags()
        {
            TagDatabase.execute("delete from CoreTagData");
        }

        private static IEnumerable<CoreTagData> matchFilter(List<CoreTagData> list)
        {
            return list.Where(tag => tag.matchFilter(CoreTagFilterPage.tagIdPattern, CoreTagFilterPage.prefixCode));
        }
    }
}
