/*
 * Keeps the in-memory list of coring-line tags in step with the database through CoreTagDataDb.
 * Scans, queueing, deletes, drag reordering and sent or cored updates each change both the list
 * and the stored rows while holding _lockObject. generateDisplayTagDataList rebuilds the list from
 * the database: the loaded validated tags come first in ascending queue order, then the not-cored
 * tags, and each row keeps its RSSI from the current list. The public counters set how many
 * validated rows are loaded and how many are trimmed again on scroll-up. The fetcher created here
 * is started and stopped through startFetchingData and stopFetchingData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Belbeza.Views;
using Belbeza.Models;
using Newtonsoft.Json.Linq;
using Belbeza.Utils;
using Belbeza.Repositories;

namespace Belbeza.ViewModels
{
    // this class is for UI
    public class CoreTagDataListViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced as a whole by generateDisplayTagDataList instead of being cleared, so a
        /// reference taken earlier from TagDataList keeps pointing at the old collection.
        /// </summary>
        private ObservableCollection<CoreTagData> tagDataList;

        /// <summary>
        /// Guards tagDataList and the counters. C# locks are reentrant, so methods already holding
        /// it can still read TagDataList, whose getter locks again.
        /// </summary>
        private object _lockObject = new object();

        private CoreTagDataFetcher dataFetcher;

        /// <summary>
        /// Validated rows requested beyond CoreTagFilterPage.minimumCoreTags; added to the load
        /// limit on regeneration and reduced, never below zero, as rows are trimmed.
        /// </summary>
        public int totalExtraCoreTagRequested;
        /// <summary>
        /// Validated rows loaded by the last regeneration, minus any rows trimmed since; zero after
        /// clear.
        /// </summary>
        public int totalCoreTagsDisplayed;
        /// <summary>
        /// Not-cored rows: recounted on regeneration, plus one per new scan, minus one per delete,
        /// zero after clear.
        /// </summary>
        public int totalActiveTags;

        public CoreTagDataListViewModel()
        {
            tagDataList = new ObservableCollection<CoreTagData>();
            totalActiveTags = 0;
            dataFetcher = new CoreTagDataFetcher(this);
        }

        public void startFetchingData()
        {
            dataFetcher.startFetching();
        }

        public void stopFetchingData()
        {
            dataFetcher.stopFetching();
        }

        /// <summary>
        /// The lock covers only reading the reference; enumerating or editing the returned
        /// collection happens outside it.
        /// </summary>
        public ObservableCollection<CoreTagData> TagDataList
        {
            get
            {
                lock (_lockObject)
                {
                    return tagDataList;
                }
            }
        }

        /// <summary>
        /// A code is trimmed and upper-cased, then matched against rows that are not validated.
        /// With no match a row is created in the database and appended. With a match only its RSSI
        /// is refreshed, and a status-0 row is also queued in the database when auto-queue mode is
        /// on.
        /// </summary>
        public void addScannedTag(string scanCode, double rssi)
        {
            if (Tools.isEmpty(scanCode))
            {
                return;
            }

            // For example " ab12 " becomes "AB12", so the same tag read with different spacing or
            // case maps to one row.
            scanCode = scanCode.Trim().ToUpper();

            lock (_lockObject)
            {
                // Validated rows are skipped, so rescanning a tag that is already cored creates a
                // new row instead of touching the old one.
                CoreTagData existTagData = findNotCoredTagDataByScanCode(scanCode);
                if (existTagData == null)
                {
                    CoreTagData newTagData = CoreTagDataDb.addScannedTagData(scanCode, rssi, CoreTagFilterPage.autoQueueMode);

                    // When the database call returns null nothing is added to the list or counted.
                    if(newTagData != null)
                    {
                        tagDataList.Add(newTagData);
                        totalActiveTags += 1;
                        CoreTagPage.showTagsReadCounter("add new tag");
                    }
                    return;
                }
                else
                {
                    // Only status-0 rows may be auto-queued; rows in any other state just get
                    // their RSSI refreshed.
                    if (existTagData.CoreStatus == (int)CoreTagData.CoreStatusEnum.NotStartedYet)
                    {
                        // update tag status
                        existTagData.RfidTagRssi = rssi;
                        if (CoreTagFilterPage.autoQueueMode)
                        {
                            CoreTagDataDb.queueOneTag(existTagData, DateTime.Now);
                        }
                    }
                    else
                    {
                        existTagData.RfidTagRssi = rssi;
                    }
                }
            }
        }

        /// <summary>
        /// The database is emptied first, then the list and both counts under the lock; the
        /// core-line server is also cleared, but only when App.TestingMode is set.
        /// </summary>
        public void clear()
        {
            // clear database
            CoreTagDataDb.deleteAllTags();
            lock (_lockObject)
            {
                // clear UI
                tagDataList.Clear();
                totalActiveTags = 0;
                totalCoreTagsDisplayed = 0;
            }

            // clear core server only in test mode
            if (App.TestingMode)
            {
                dataFetcher.clearTagsInCoreLineServer();
            }
        }

        /// <summary>
        /// Drops validated rows from the top of the list, where the lowest queue orders sit after
        /// regeneration. For example, with minimumCoreTags 5, 8 rows displayed and 3 extra
        /// requested, three rows are removed at index 0, leaving 5 displayed and 0 extra.
        /// </summary>
        public void removeExtraCoreTagsAfterScrollUp(int indexTopVisibleItem, int indexBottomVisibleItem)
        {
            int totalTagsNeedRemove = needReduceCoreTagsDisplayed(indexTopVisibleItem, indexBottomVisibleItem);
            if(totalTagsNeedRemove <= 0)
            {
                return;
            }

            lock (_lockObject)
            {
                for (int i = 0; i < totalTagsNeedRemove; i++)
                {
                    TagDataList.RemoveAt(0);
                }

                // Math.Max keeps the request count non-negative: 2 extra requested and 3 rows
                // removed gives 0, not -1.
                totalExtraCoreTagRequested = Math.Max(0, totalExtraCoreTagRequested - totalTagsNeedRemove);

                totalCoreTagsDisplayed -= totalTagsNeedRemove;
            }
        }

        /// <summary>
        /// One timestamp is written to the database and copied to every status-0 row in the list,
        /// so both carry the same QueueTime; those rows move from status 0 to 1.
        /// </summary>
        public void queueAllScannedTags()
        {
            DateTime curTime = DateTime.Now;

            CoreTagDataDb.queueAllScannedTags(curTime);

            lock (_lockObject)
            {
                foreach(CoreTagData tagData in tagDataList)
                {
                    if(tagData.CoreStatus == (int)CoreTagData.CoreStatusEnum.NotStartedYet)
                    {
                        tagData.QueueTime = curTime;
                        tagData.CoreStatus = (int)CoreTagData.CoreStatusEnum.Queued;
                    }
                }
            }
        }

        /// <summary>
        /// Status-3 rows and rows no longer listed are refused and false is returned. Otherwise
        /// every row after the deleted one has its QueueOrder lowered by one in memory, keeping the
        /// numbering gap-free; for example, deleting order 4 from 4, 5, 6 leaves 4, 5.
        /// </summary>
        public bool deleteTag(CoreTagData tagData)
        {
            if((int)CoreTagData.CoreStatusEnum.Validated == tagData.CoreStatus)
            {
                // can't delete cored tag;
                return false;
            }
            lock (_lockObject)
            {
                int tagIndex = findIndexOfTagDataById(tagData.Id);
                if (tagIndex < 0)
                {
                    return false;
                }
                // update queue order
                for (int i = tagIndex + 1; i < tagDataList.Count; i++)
                {
                    tagDataList[i].QueueOrder -= 1;
                }
                // remove from UI list
                tagDataList.RemoveAt(tagIndex);
                // remove from DB
                CoreTagDataDb.deleteTagData(tagData);
                totalActiveTags -= 1;
            }

            CoreTagPage.showTagsReadCounter("delete 1 tag");

            return true;
        }

        /// <summary>
        /// Drag-and-drop reorder that assumes list position follows QueueOrder. The source takes
        /// the target's QueueOrder, and each row between them shifts one step toward the source's
        /// old place, with each change written to the database at once. Moving down from [a1, S2,
        /// b3, T4]: S becomes 4, b becomes 2, T becomes 3, and the list reads [a, b, T, S].
        /// </summary>
        public void moveTag(CoreTagData tagSource, CoreTagData tagTarget)
        {
            if (tagSource == null || tagTarget == null || tagSource == tagTarget)
            {
                return ;
            }

            int sourceTagIndex = tagDataList.IndexOf(tagSource);
            int targetTagIndex = tagDataList.IndexOf(tagTarget);
            // Both rows must be in the current list; otherwise nothing is changed.
            if(sourceTagIndex < 0 || targetTagIndex < 0)
            {
                return;
            }

            lock (_lockObject)
            {
                // update queue order
                if (tagSource.QueueOrder < tagTarget.QueueOrder)
                {
                    tagSource.QueueOrder = tagTarget.QueueOrder;
                    CoreTagDataDb.updateQueueOrder(tagSource.Id, tagSource.QueueOrder);

                    for (int i = sourceTagIndex + 1; i <= targetTagIndex; i++)
                    {
                        tagDataList[i].QueueOrder -= 1;
                        CoreTagDataDb.updateQueueOrder(tagDataList[i].Id, tagDataList[i].QueueOrder);
                    }
                }
                else
                {
                    // Moving up: rows from the target down to just above the source each gain one,
                    // so moving source order 4 onto target order 2 turns 2 and 3 into 3 and 4.
                    tagSource.QueueOrder = tagTarget.QueueOrder;
                    CoreTagDataDb.updateQueueOrder(tagSource.Id, tagSource.QueueOrder);

                    for (int i = sourceTagIndex - 1; i >= targetTagIndex; i--)
                    {
                        tagDataList[i].QueueOrder += 1;
                        CoreTagDataDb.updateQueueOrder(tagDataList[i].Id, tagDataList[i].QueueOrder);
                    }
                }

                // update UI
                tagDataList.Remove(tagSource);
                // targetTagIndex is the target's index before removal, so the source lands just
                // below the target when moving down and just above it when moving up, matching the
                // QueueOrder shifts.
                tagDataList.Insert(targetTagIndex, tagSource);

                // Drag-state flags on both rows are cleared once the move is done.
                tagSource.IsBeingDragged = false;
                tagTarget.IsBeingDraggedOverFromAbove = false;
                tagTarget.IsBeingDraggedOverFromBelow = false;
            }
        }

        /// <summary>
        /// Builds the new list and swaps it in under the lock, so no update lands on the old list
        /// meanwhile. The validated load limit is minimumCoreTags plus totalExtraCoreTagRequested,
        /// so 5 + 3 allows up to 8 rows.
        /// </summary>
        public void generateDisplayTagDataList()
        {
            lock (_lockObject)
            {
                // get validated tag data order by queue order desc
                List <CoreTagData> validatedCoredTagList =
                    CoreTagDataDb.getTagDataListByCoreStatus((int)CoreTagData.CoreStatusEnum.Validated, CoreTagFilterPage.minimumCoreTags + totalExtraCoreTagRequested);
                totalCoreTagsDisplayed = validatedCoredTagList.Count;

                // get not cored tag list order by rfid tag time desc
                List <CoreTagData> notCoredTagList = CoreTagDataDb.getNotCoredTagDataList();
                totalActiveTags = notCoredTagList.Count;


                // order by queue order
                ObservableCollection<CoreTagData> newUiTagList = new ObservableCollection<CoreTagData>();
                // Validated rows come back in descending queue order and are added reversed, so the
                // list runs ascending; not-cored rows follow in the order returned.
                addDbTagListToUiTagList(newUiTagList, validatedCoredTagList, false);
                addDbTagListToUiTagList(newUiTagList, notCoredTagList, true);

                tagDataList = newUiTagList;
            }

            CoreTagPage.showTagsReadCounter("regenerate list");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Linear search by Id, returning -1 when absent. Callers here hold the lock.
        /// </summary>
        private int findIndexOfTagDataById(int id)
        {
            int nTags = tagDataList.Count;
            for (int i = 0; i < nTags; i++)
            {
                if (tagDataList[i].Id == id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first non-validated row with exactly this code. The comparison is
        /// case-sensitive, which is why addScannedTag normalizes the code first.
        /// </summary>
        private CoreTagData findNotCoredTagDataByScanCode(string scanCode)
        {
            foreach (CoreTagData tagData in tagDataList)
            {
                if (tagData.ScanCode.Equals(scanCode) && 
                    tagData.CoreStatus != (int)CoreTagData.CoreStatusEnum.Validated)
                {
                    return tagData;
                }
            }
            return null;
        }

        /// <summary>
        /// Rows not in the current list get -100.0.
        /// </summary>
        private double findRfidRssiOfTagDataById(int id)
        {
            lock (_lockObject)
            {
                int nTags = tagDataList.Count;
                for (int i = 0; i < nTags; i++)
                {
                    CoreTagData tag = tagDataList[i];
                    if (tag.Id == id)
                    {
                        return tag.RfidTagRssi;
                    }
                }
            }
            return -100.0;
        }

        /// <summary>
        /// With ascending false the source list is walked from its end.
        /// </summary>
        private void addDbTagListToUiTagList(ObservableCollection<CoreTagData> uiTagList, 
            List<CoreTagData> dbTagList, bool ascending)
        {
            int nDbTags = dbTagList.Count;
            for (int i = 0; i < nDbTags; i++) {
                CoreTagData dbTagData = ascending ? dbTagList[i] : dbTagList[nDbTags - 1 - i];
                // get the rfid tag rssi from tagDataList
                dbTagData.RfidTagRssi = findRfidRssiOfTagDataById(dbTagData.Id);
                uiTagList.Add(dbTagData);
            }
        }

        /// <summary>
        /// Returns how many rows to trim; 0 or a negative value means none. All extra rows go when
        /// the bottom row is visible, or when the row minimumCoreTags below the top visible one is
        /// not validated. For example, with min 5, 8 displayed and top 0, a non-validated row 5
        /// gives 3.
        /// </summary>
        private int needReduceCoreTagsDisplayed(int indexTopVisibleItem, int indexBottomVisibleItem)
        {
            int diffAmount = totalCoreTagsDisplayed - CoreTagFilterPage.minimumCoreTags;
            if (diffAmount <= 0)
            {
                return diffAmount;
            }
            if (indexBottomVisibleItem >= TagDataList.Count - 1)
            {
                return diffAmount;
            }

            // if leading tag after last minimumCoreTags is not at cored yet
            int nextTag = indexTopVisibleItem + CoreTagFilterPage.minimumCoreTags;
            if (nextTag < TagDataList.Count 
                && TagDataList[nextTag].CoreStatus != (int)CoreTagData.CoreStatusEnum.Validated)
            {
                return diffAmount;
            }

            return 0;

        }


        /// <summary>
        /// Server copies replace local rows matched by Id after taking the local RSSI; ids not in
        /// the list are ignored.
        /// </summary>
        public void updateFetchedBaleDataList(Dictionary<int, CoreTagData> serverTagList)
        {
            lock(_lockObject)
            {
                foreach(CoreTagData tagData in serverTagList.Values)
                {
                    // find the index of tagDataList
                    int tagIndex = findIndexOfTagDataById(tagData.Id);
                    if (tagIndex >= 0)
                    {
                        CoreTagData localTag = tagDataList[tagIndex];
                        // set rssi to latest value;
                        tagData.RfidTagRssi = localTag.RfidTagRssi;
                        // Setting through the indexer makes the ObservableCollection raise a
                        // Replace change for that position.
                        tagDataList[tagIndex] = tagData;
                    }
                }
            }
            CoreTagPage.showTagsReadCounter("return:"+ serverTagList.Count.ToString());
        }

        /// <summary>
        /// Only Queued or NotStartedYet rows become Sent, in the database and in memory with one
        /// timestamp; rows in other states, including validated ones, are left as they are.
        /// </summary>
        public void updateTagDataCoreStatusToSent(int id)
        {
            lock (_lockObject)
            {
                int tagIndex = findIndexOfTagDataById(id);
                if (tagIndex < 0)
                {
                    return;
                }

                CoreTagData tag = tagDataList[tagIndex];
                // update to sent status if queueTime has no changed
                if ((int)CoreTagData.CoreStatusEnum.Queued == tag.CoreStatus
                    || (int)CoreTagData.CoreStatusEnum.NotStartedYet == tag.CoreStatus)
                {
                    DateTime sentTime = DateTime.Now;
                    CoreTagDataDb.updateCoreStatusToSent(id, sentTime);
                    tag.SentTime = sentTime;
                    tag.CoreStatus = (int)CoreTagData.CoreStatusEnum.Sent;
                }
            }
        }

        /// <summary>
        /// Any non-validated row becomes validated with the given time; a repeat for a validated
        /// row is ignored, so the first core time is kept.
        /// </summary>
        public void updateTagDataCoreStatusToCored(int id, DateTime time)
        {
            lock (_lockObject)
            {
                int tagIndex = findIndexOfTagDataById(id);
                if (tagIndex < 0)
                {
                    return;
                }

                CoreTagData tag = tagDataList[tagIndex];
                // ignore the invalid updating request
                if ((int)CoreTagData.CoreStatusEnum.Validated != tag.CoreStatus)
                {
                    CoreTagDataDb.updateCoreStatusToCored(id, time);
                    tag.CoreTime = time;
                    tag.CoreStatus = (int) CoreTagData.CoreStatusEnum.Validated;
                }
            }
        }



    }
}
