/*
 * Reads and writes the TestTagData table through TagDatabase, so every call holds dbLock and every
 * read comes back ordered by Id with each row's bale fields rebuilt. The update methods match rows
 * by Id or Status, and a match on no row changes nothing without an error.
 */
using System.Collections.Generic;
using Belbeza.Models;

namespace Belbeza.Utils
{
    /// <summary>
    /// Stored bales of the Receive page.
    /// </summary>
    public static class TestTagDataDb
    {
        public static TestTagData insertTagData(TestTagData tag)
        {
            return TagDatabase.insert(tag);
        }

        public static List<TestTagData> getAllTagDataList()
        {
            return TagDatabase.query<TestTagData>("select * from TestTagData order by Id");
        }

        public static List<TestTagData> getTagDataListByStatus(int status)
        {
            return TagDatabase.query<TestTagData>("select * from TestTagData where Status = ? order by Id", status);
        }

        public static void updateStatusById(int id, int status)
        {
            TagDatabase.execute("update TestTagData set Status = ? where Id = ?", status, id);
        }

        public static void updateStatusJsonDataById(int id, int status, string jsonData)
        {
            TagDatabase.execute("update TestTagData set Status = ?, JsonData = ? where Id = ?", status, jsonData, id);
        }

        /// <summary>
        /// Queues every paired bale and returns them.
        /// </summary>
        public static List<TestTagData> updatePairedTagsToQueued()
        {
            // dbLock is held across the read and the update so that no other TagDatabase call can
            // pair a bale between them. The returned list is then exactly the rows the update
            // changed. C# locks are reentrant, so the nested locks in query and execute do not
            // block.
            lock (TagDatabase.dbLock)
            {
                List<TestTagData> list = getTagDataListByStatus(TestTagData.TestStatus_Paired);
                TagDatabase.execute("update TestTagData set Status = ? where Status = ?", TestTagData.TestStatus_Queued, TestTagData.TestStatus_Paired);
                foreach (TestTagData tag in list)
                {
                    // These rows were read before the update, so their in-memory Status is set
                    // here to match the database.
                    tag.Status = TestTagData.TestStatus_Queued;
                }
                return list;
            }
        }

        public static void deleteAllTags()
        {
            TagDatabase.execute("delete from TestTagData");
        }
    }
}
