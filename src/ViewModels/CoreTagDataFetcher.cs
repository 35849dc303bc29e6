/*
 * Runs the server side of the coring line page for CoreTagDataListViewModel. startFetching launches
 * a background loop that every three seconds looks up bale data for the page's rows not fetched
 * yet, sends the queued rows in queue order to the coring line, and asks the line which sent rows
 * are cored. The coring line answers by "sequence", which is the row Id. The page list is refreshed
 * when a row became sent or cored. stopFetching cancels the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json.Linq;
using Belbeza.Models;
using Belbeza.Repositories;
using Belbeza.Utils;
using Belbeza.Views;

namespace Belbeza.ViewModels
{
    public class CoreTagDataFetcher
    {
        private CoreTagDataListViewModel viewModel;

        /// <summary>
        /// Created anew by each startFetching; a loop still running from an earlier start is
        /// cancelled first, so the page opening again never runs two loops.
        /// </summary>
        private CancellationTokenSource _cts;

        public CoreTagDataFetcher(CoreTagDataListViewModel model)
        {
            viewModel = model;
        }

        public void startFetching()
        {
            _cts?.Cancel();
            CancellationTokenSource cts = new CancellationTokenSource();
            _cts = cts;
            Task.Run(async () =>
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    // Nothing is asked of the server while the network is down.
                    if (!Tools.checkNetworkDisconnected())
                    {
                        await retrieveBaleDataFromServer();

                        bool sent = sendQueuedTagsToServer();
                        bool cored = retrieveSentTagsStatusFromServer();
                        if (sent || cored)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                CoreTagPage.refreshListView();
                            });
                        }
                    }

                    await Task.Delay(TimeSpan.FromSeconds(3), cts.Token);
                }
            }, cts.Token);
        }

        public void stopFetching()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Clears the tags on the coring line.
        /// </summary>
        public void clearTagsInCoreLineServer()
        {
            HttpApiClient.clearTagsInCoreLineServer();
        }

        /// <summary>
        /// Looks up the page's rows at status 0. Matched rows get their bale data and Exist, the
        /// other requested rows NotExist, so they are not asked again. The statuses are kept on the
        /// rows in memory only: rows rebuilt from the database are looked up again.
        /// </summary>
        private async Task retrieveBaleDataFromServer()
        {
            // The list is read on the main thread, where it is changed.
            List<CoreTagData> notFetchedTagList = await MainThread.InvokeOnMainThreadAsync(() =>
                viewModel.TagDataList.Where(t => t.Status == CoreTagData.Status_NotFetched).ToList());
            if (notFetchedTagList.Count == 0)
            {
                return;
            }

            List<string> codes = notFetchedTagList.Select(t => t.ScanCode).Distinct().ToList();
            object output = await HttpApiClient.getBaleDataByTagIdList(codes);
            if (output is not JArray tagArray)
            {
                return;
            }

            Dictionary<int, CoreTagData> fetchedBaleList = new Dictionary<int, CoreTagData>();
            int nTags = Tools.countArray(tagArray);
            for (int i = 0; i < nTags; ++i)
            {
                JObject oneJsonObj = (JObject)tagArray[i];
                string tagId = CoreTagData.getTagIdFromJson(oneJsonObj);
                // The same code may be on several rows (a cored one and a new scan).
                foreach (CoreTagData tagData in notFetchedTagList.Where(t => t.ScanCode == tagId))
                {
                    tagData.readBaleDataFromJson(oneJsonObj);
                    tagData.Status = CoreTagData.Status_Valid;
                    fetchedBaleList[tagData.Id] = tagData;
                }
            }

            foreach (CoreTagData tagData in notFetchedTagList)
            {
                if (!fetchedBaleList.ContainsKey(tagData.Id))
                {
                    tagData.Status = CoreTagData.Status_Invalid;
                }
            }

            if (fetchedBaleList.Count > 0)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    viewModel.updateFetchedBaleDataList(fetchedBaleList);
                });
            }
        }

        /// <summary>
        /// Sends every queued row in one request, in queue order. Each row the line accepted moves
        /// to sent; the others stay queued and are sent again on the next round.
        /// </summary>
        private bool sendQueuedTagsToServer()
        {
            List<CoreTagData> list = getNotCoredTagDataList(CoreTagData.CoreStatusEnum.Queued);
            if (list.Count == 0)
            {
                return false;
            }

            object result = HttpApiClient.sendTagDataListToCoreLineServer(list);
            if (result is not JArray array)
            {
                return false;
            }

            bool changed = false;
            foreach (JToken item in array)
            {
                int sequence = (int)item["sequence"];
                if (list.Exists(t => t.Id == sequence))
                {
                    // The view model stores only the rows it lists; one the page's filter hides is stored here.
                    CoreTagDataDb.updateCoreStatusToSent(sequence, DateTime.Now);
                    viewModel.updateTagDataCoreStatusToSent(sequence);
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Asks the line about the sent rows and moves each cored one to cored with the line's time.
        /// </summary>
        private bool retrieveSentTagsStatusFromServer()
        {
            List<CoreTagData> list = getNotCoredTagDataList(CoreTagData.CoreStatusEnum.Sent);
            if (list.Count == 0)
            {
                return false;
            }

            object result = HttpApiClient.retrieveTagStatusFromCoreLineServer(list);
            if (result is not JArray array)
            {
                return false;
            }

            bool changed = false;
            foreach (JToken item in array)
            {
                int sequence = (int)item["sequence"];
                if (list.Exists(t => t.Id == sequence))
                {
                    DateTime timestamp = Tools.toDateTime((string)item["timestamp"], "yyyy-MM-ddTHH:mm:ss");
                    CoreTagDataDb.updateCoreStatusToCored(sequence, timestamp);
                    viewModel.updateTagDataCoreStatusToCored(sequence, timestamp);
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Stored rows not cored yet at the given stage, in queue order, those the page's filter hides included.
        /// </summary>
        private static List<CoreTagData> getNotCoredTagDataList(CoreTagData.CoreStatusEnum status)
        {
            return CoreTagDataDb.getNotCoredTagDataList(false).Where(t => t.CoreStatus == (int)status).ToList();
        }
    }
}
