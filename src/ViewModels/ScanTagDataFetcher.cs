/*
 * Polls the server in the background for bale data of scanned tags not yet fetched, as listed by
 * ScanTagDataDb. Each round asks for all such codes at once. Matched tags get their bale JSON,
 * Exist status and a database update, the other requested codes are marked NotExist, and the
 * matched set is passed to the view model on the main thread. stopFetching cancels the token that
 * startFetching creates.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Belbeza.Models;
using Belbeza.Views;
using Newtonsoft.Json.Linq;
using Belbeza.Repositories;
using Belbeza.Utils;

namespace Belbeza.ViewModels
{
    public class ScanTagDataFetcher
    {
        private ScanTagDataListViewModel viewModel;

        /// <summary>
        /// Created anew by each startFetching; stopFetching cancels whichever one is current, so it
        /// only works after a start.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;
        private System.Threading.Tasks.Task _backgroundTask;

        public ScanTagDataFetcher(ScanTagDataListViewModel model)
        {
            viewModel = model;
        }

        public void startFetching()
        {
            _cts = new System.Threading.CancellationTokenSource();
            System.Threading.CancellationToken token = _cts.Token;
            _backgroundTask = System.Threading.Tasks.Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    ScanTagPage.showTagsReadCounter("wakeup");

                    retrieveBaleDataFromServer();

                    // A round starts about 3 seconds after the previous one ends, so rounds never
                    // overlap. Cancelling during the wait ends the delay with a cancellation
                    // exception, which ends the loop.
                    await Task.Delay(TimeSpan.FromSeconds(3), token);
                }
            }, token);
        }

        public void stopFetching()
        {
            _cts.Cancel();
        }


        private void retrieveBaleDataFromServer()
        {
            // next not processed tag id
            List<string> notFetchedTagList = ScanTagDataDb.getNotFetchedTagCodeList();

            if (notFetchedTagList.Count > 0)
            {
                // send request to server
                ScanTagPage.showTagsReadCounter($"fetch:{notFetchedTagList.Count}");
                // Null means the network was down; an empty dictionary means nothing matched.
                Dictionary<string, ScanTagData> fetchedBaleList = fetchBaleData(notFetchedTagList);
                if (fetchedBaleList == null || fetchedBaleList.Count == 0)
                {
                    ScanTagPage.showTagsReadCounter("return:0");
                    return;
                }

                // update database
                Device.BeginInvokeOnMainThread(() => {

                    // Database writes have already happened on the background thread; only the
                    // list update is moved to the main thread.
                    viewModel.updateFetchedBaleDataList(fetchedBaleList);

                });
            }
        }

        private Dictionary<string, ScanTagData> fetchBaleData(List<string> notFetchedTagList)
        {
            // check network connection status
            if (Tools.checkNetworkDisconnected())
            {
                return null;
            }


            Dictionary<string, ScanTagData> dataList = new Dictionary<string, ScanTagData>();

            // Any response other than a JSON array yields an empty dictionary and no database
            // changes.
            object output = HttpApiClient.getBaleDataByTagIdList(notFetchedTagList).GetAwaiter().GetResult();
            if (output is JArray tagArray)
            {
                int nTags = Tools.countArray(tagArray);
                for (int i = 0; i < nTags; ++i)
                {
                    JObject oneJsonObj = (JObject)tagArray[i];
                    string tagId = Models.BaleData.getTagIdFromJson(oneJsonObj);
                    // find scan tag by ScanCode
                    ScanTagData existTagData = ScanTagDataDb.findTagDataByScanCode(tagId);
                    // Server entries with no local row for their tag id are skipped.
                    if (existTagData != null)
                    {
                        // append bale data
                        existTagData.readBaleDataFromJson(oneJsonObj);
                        existTagData.Status = (int)ScanTagData.TagStatusEnum.Exist;

                        // add to return list
                        dataList.Add(existTagData.ScanCode, existTagData);

                        // update to database
                        ScanTagDataDb.updateBaleData(tagId, existTagData.JsonData);
                    }
                }

                // update tag data NotExist
                foreach (string tagCode in notFetchedTagList)
                {
                    // Matching is by exact string, so a requested code counts as returned only
                    // when the stored ScanCode equals it.
                    if (!dataList.ContainsKey(tagCode))
                    {
                        ScanTagDataDb.updateStatus(tagCode, (int)ScanTagData.TagStatusEnum.NotExist);
                    }
                }
            }
            return dataList;
        }
    }
}
