/*
 * Runs the server side of the bale pairing workflow for TestTagDataListViewModel. startFetching
 * launches a background loop that every three seconds uploads tags in status 2 from the local
 * database and marks each acknowledged one as sent through the view model, then asks the coring
 * line about sent tags and moves the cored ones to status 4. stopFetching cancels
 * that loop through the shared token source. The two search methods clear the view model and
 * database, then fetch bale records on a worker thread, load them into the view model, pick a
 * default selection and refresh the page on the main thread. Server replies identify tags by a
 * "sequence" value that is matched against local Ids.
 */
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json.Linq;
using Belbeza.Models;
using Belbeza.Repositories;
using Belbeza.Utils;
using Belbeza.Views;

namespace Belbeza.ViewModels
{
    public class TestTagDataFetcher
    {
        private TestTagDataListViewModel viewModel;
        /// <summary>
        /// Created anew by each startFetching call; stopFetching needs startFetching to have run
        /// first.
        /// </summary>
        private CancellationTokenSource _cts;
        private Task _backgroundTask;

        public TestTagDataFetcher(TestTagDataListViewModel model)
        {
            viewModel = model;
        }

        public void startFetching()
        {
            _cts                            = new CancellationTokenSource();
            CancellationToken token         = _cts.Token;

            _backgroundTask                 = Task.Run( async () =>
                                                {
                                                    while (!token.IsCancellationRequested)
                                                    {
                                                        sendQueuedTagsToServer();
                                                        retrieveSentTagsStatusFromServer();

                                                        // Cancelling during the delay ends the task as
                                                        // cancelled instead of running one more upload.
                                                        await Task.Delay( TimeSpan.FromSeconds( 3 ) , token );
                                                    }
                                                } , token );
        }

        public void stopFetching()
        {
            _cts.Cancel();
        }

        public void searchTagsByInternalReferenceNumberFromServer(string irn, TestTagDataListViewDir dir )
        {
            if(Tools.isEmpty(irn)  )
            {
                return;
            }

            // clear already deletes all tags from the database; both run before the request, so
            // the list is empty even when the server reply is unusable.
            viewModel.clear();
            TestTagDataDb.deleteAllTags();

            Task.Run( async () =>
            {
                var result                  = HttpApiClient.getBaleDataByInternalReferenceNumber( irn );

                // Any reply that is not a JSON array leaves the cleared list empty and the page
                // unrefreshed.
                if(result is not JArray baleDataList)
                {
                    return;
                }

                // The records are listed on the main thread, which the shown list needs; the default
                // selection runs on this worker thread.
                await MainThread.InvokeOnMainThreadAsync( () => viewModel.addServerReturnedTagDataList( baleDataList ) );
                viewModel.setDefaultSelectedTag();

                MainThread.BeginInvokeOnMainThread( () =>
                {
                    TestTagPage.refreshListView();
                } );
            } );
        }

        /// <summary>
        /// Same flow as the reference-number search, with the purchase account as the lookup key.
        /// </summary>
        public void searchTagsByPurchaseAccountFromServer( string pacc , TestTagDataListViewDir dir )
        {
            if ( Tools.isEmpty( pacc ) )
            {
                return;
            }

            viewModel.clear();
            TestTagDataDb.deleteAllTags();

            Task.Run( async () =>
            {
                var result                  = HttpApiClient.getBaleDataByPurchaseAccount( pacc );

                if ( result is not JArray baleDataList )
                {
                    return;
                }

                await MainThread.InvokeOnMainThreadAsync( () => viewModel.addServerReturnedTagDataList( baleDataList ) );
                viewModel.setDefaultSelectedTag();

                MainThread.BeginInvokeOnMainThread( () =>
                {
                    TestTagPage.refreshListView();
                } );
            } );
        }

        /// <summary>
        /// Uploads every queued tag in one request. The reply lists accepted tags by sequence, and
        /// each one found moves from 2 to 3 through the view model, which also updates the
        /// database. Tags missing from the reply stay queued and are sent again on the next pass.
        /// </summary>
        private void sendQueuedTagsToServer()
        {
            var list                        = TestTagDataDb.getTagDataListByStatus(TestTagData.TestStatus_Queued);

            if(list.Count == 0 )
            {
                return;                        // queue is empty. do NOTHING
            }

            TestTagPage.showTagsReadCounter( "queue:" + list.Count.ToString() );

            var result                      = HttpApiClient.sendTagDataListToCoreLineServer( list );

            if(result is not JArray array)
            {
                return;
            }

            int count                       = array.Count;

            for( int i = 0; i < count; i++)
            {
                // Unknown sequences are skipped, because only tags in this batch can match.
                int sequence                = (int)array[i]["sequence"];
                var tagData                 = findTagDataById(list , sequence)  ;

                if(tagData != null)
                {
                    viewModel.updateTagDataTestStatusToSent( tagData.Id );
                }
            }
        }

        /// <summary>
        /// Asks the server about tags in status 3 and moves each reported one to status 4. The list
        /// view is refreshed only if at least one tag actually changed.
        /// </summary>
        private void retrieveSentTagsStatusFromServer()
        {
            var list                        = TestTagDataDb.getTagDataListByStatus(TestTagData.TestStatus_Sent);

            if (list.Count == 0)
            {
                return;                        // queue is empty. do NOTHING
            }

            var result                      = HttpApiClient.retrieveTagStatusFromCoreLineServer( list );

            if ( result is not JArray array )
            {
                return;
            }

            int count                       = array.Count;

            bool UiNeedsRefresh             = false  ;

            for ( int i = 0; i < count; i++ )
            {
                var json                    = array[i];
                int sequence                = (int)json["sequence"];
                var tagData                 = findTagDataById( list , sequence );

                if ( tagData != null)
                {
                    var timestamp           = Tools.toDateTime( (string) json["timestamp"] , "yyyy-MM-ddTHH:mm:ss" );

                    if (viewModel.updateTagDataTestStatusToCored( tagData.Id , timestamp))
                    {
                        UiNeedsRefresh  = true;
                    }
                }
            }

            if(UiNeedsRefresh)
            {
                MainThread.BeginInvokeOnMainThread( () =>
                {
                    TestTagPage.refreshListView();
                } );
            }
        }

        /// <summary>
        /// Searches the batch that was just sent, not the displayed list, and returns the first tag
        /// whose Id equals the sequence, or null.
        /// </summary>
        private static TestTagData? findTagDataById( List<TestTagData> list , int id )
        {
            foreach ( var v in list )
            {
                if ( v.Id == id )
                {
                    return v;
                }
            }

            return null;
        }
    }
}
