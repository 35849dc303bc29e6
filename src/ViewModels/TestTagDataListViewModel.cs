/*
 * Holds the bale records fetched from the server and drives pairing each one with a scanned RFID
 * tag or barcode. Records are stored in the local database and shown in an observable collection
 * guarded by a private lock. TestTagDataFetcher, built in the constructor, fills the list and
 * advances record status on background threads. Status runs 0 for unpaired, 2 for queued, 3 for
 * sent and 4 for cored, and each change is written to the database and to the shown object.
 * setScanData applies each scan to the selected record and then moves the selection to the next
 * unpaired one.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using Belbeza.Models;
using Belbeza.Repositories;
using Belbeza.Utils;
using Belbeza.Views;

namespace Belbeza.ViewModels
{
    public class TestTagDataListViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<TestTagData> tagDataList;
        private object _lockObject = new object();
        private TestTagData selectedTagData;
        private TestTagDataFetcher dataFetcher;

        /// <summary>
        /// Count of loaded records, which findFirstUnPairedTag and setDefaultSelectedTag use as the
        /// list length, so it must stay equal to tagDataList.Count.
        /// </summary>
        public int totalTags=0;

        public TestTagDataListViewModel()
        {
            tagDataList                             = new ObservableCollection<TestTagData>();
            totalTags                               = 0;
            dataFetcher                             = new TestTagDataFetcher( this );
        }

        public void startFetchingData()
        {
            dataFetcher.startFetching();
        }

        public void stopFetchingData()
        {
            dataFetcher.stopFetching();
        }

        public void searchTagDataByInternalReferenceNumber( string irn, TestTagDataListViewDir dir )
        {
            dataFetcher.searchTagsByInternalReferenceNumberFromServer( irn, dir );
        }

        public void searchTagDataByPurchaseAccount( string pacc, TestTagDataListViewDir dir )
        {
            dataFetcher.searchTagsByPurchaseAccountFromServer( pacc , dir );
        }

        /// <summary>
        /// Changes the selection only when the record differs by Id, so reassigning the same record
        /// raises no notification. The previous record is unhighlighted before the new one is
        /// highlighted, and setting null clears both.
        /// </summary>
        public TestTagData SelectedTagData
        {
            get => selectedTagData;
            set
            {
                if(selectedTagData == null)
                {
                    if(value != null)
                    {
                        selectedTagData         = value;

                        selectedTagData.IsSelected = true;
                        OnPropertyChanged( nameof( SelectedTagData ) );
                    }
                    else
                    {
                        // do nothing , input  SelectedTagData and current selectedTagData are all null
                    }
                }
                else
                {
                    if(value == null)
                    {
                        selectedTagData.IsSelected  = false;
                        selectedTagData             = null;

                        OnPropertyChanged( nameof( SelectedTagData ) );
                    }
                    else  // selectedTagData != null  and input SelectedTagData != null
                    {
                        if(value.Id!= selectedTagData.Id)
                        {
                            selectedTagData.IsSelected  = false;
                            selectedTagData             = value;
                            selectedTagData.IsSelected  = true;

                            OnPropertyChanged( nameof( SelectedTagData ) );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first record in status 0, or the first record when none is in status 0; does
        /// nothing on an empty list. It is called from the fetcher's worker thread, so the change
        /// notification is posted to the main thread.
        /// </summary>
        public void setDefaultSelectedTag()
        {
            if(totalTags == 0)
            {
                return;
            }

            var tagData                             = findFirstUnPairedTag();

            if( tagData == null)
            {
                SelectedTagData                     = TagDataList[0];
            }
            else
            {
                SelectedTagData                     = tagData;
            }

            SelectedTagData.IsSelected              = true;
        }

        public ObservableCollection<TestTagData> TagDataList
        {
            get
            {
                lock ( _lockObject )
                {
                    return tagDataList;
                }
            }
        }

        /// <summary>
        /// Builds one record per JSON object, inserts it into the database and lists the instance
        /// the insert returns, whose Id later lookups and server sequence matching rely on.
        /// </summary>
        public void addServerReturnedTagDataList( JArray dataList )
        {
            lock ( _lockObject )
            {
                int count                           = dataList.Count;
            
                for ( int i = 0 ; i < count ; i++ )
                {
                    var bd                          = new TestTagData( dataList[i] as JObject );

                    bd                              = TestTagDataDb.insertTagData( bd );

                    tagDataList.Add( bd );

                    totalTags++;
                }

                TestTagPage.showTagsReadCounter( "insert new tag" );
            }
        }

        public void clear()
        {
            TestTagDataDb.deleteAllTags();

            lock ( _lockObject )
            {
                tagDataList.Clear();
                totalTags                           = 0;
            }
        }

        /// <summary>
        /// Applies one scan to the selection. With nothing selected, the scan only selects the
        /// record it matches. With an unpaired selection, a code that no record uses is paired to
        /// it, and a code already in use selects that record instead. With a paired selection, a
        /// matching code confirms the pairing, and a different unused code needs the user's consent
        /// to re-pair.
        /// </summary>
        public async Task setScanData( string scanCode , bool isRfidCode , double rssi , bool autoQueue)
        {
            if ( Tools.isEmpty( scanCode ) || totalTags == 0 )
            {
                return;                                         // Do nothing
            }

            // Trimmed and uppercased before comparison, because findTagDataByScanCode compares
            // exactly.
            scanCode                                    = scanCode.Trim().ToUpper();

            if(SelectedTagData == null)  // no tag is selected, select the tag according the scanCode or rfid code
            {
                var tagData                             = findTagDataByScanCode(scanCode , isRfidCode);

                if(tagData != null)
                {
                    SelectedTagData                     = tagData;
                    SelectedTagData.RfidTagRssi         = rssi;
                }

                return;  // End of function.
            }
            else // there is a selected tag
            { 
                if(Tools.isEmpty(SelectedTagData.bd_ebid)) // selected tag is not paired yet
                {
                    var one                             = findTagDataByScanCode( scanCode , isRfidCode );

                    if(one == null)
                    {
                        SelectedTagData.pairScanCode( scanCode , isRfidCode ); // selected tag is not paired , cool.

                        SelectedTagData.RfidTagRssi     = rssi;

                        if ( autoQueue )
                        {
                            queueOneTag( SelectedTagData );
                        }

                        // Moving focus after pairing sends the next scan to the next unpaired
                        // record; when none is left, the selection stays here.
                        focusFirstUnPairedTag();
                    }
                    else
                    {
                        SelectedTagData                 = one;     // select one has the same barcode
                        SelectedTagData.RfidTagRssi     = rssi;
                    }
                }
                else
                {
                    if(SelectedTagData.matchScanCode( scanCode , isRfidCode )) // selected tag is paired . and matched it match the new one
                    {
                        if ( autoQueue )
                        {
                            queueOneTag( SelectedTagData );
                        }

                        SelectedTagData.RfidTagRssi = rssi;

                        focusFirstUnPairedTag();
                    }
                    else  // selected tag is paired , but NOT match it
                    {
                        var one                             = findTagDataByScanCode( scanCode , isRfidCode );

                        if ( one == null )
                        {
                            // Awaited, so the method suspends until the user answers; "No" leaves
                            // the record and the selection unchanged.
                            var answer = await Application.Current.MainPage.DisplayAlert( "Confirm" , "Do you want to update RFID Tag for this bale ?" , "Yes" , "No" );

                            if ( answer )
                            {
                                SelectedTagData.pairScanCode( scanCode , isRfidCode );
                                SelectedTagData.RfidTagRssi     = rssi;  // data structure binding changes the UI color

                                if ( autoQueue )
                                {
                                    queueOneTag( SelectedTagData ); // data structure and Phone DB
                                }

                                focusFirstUnPairedTag();
                            }
                        }
                        else
                        {
                            SelectedTagData                 = one;     // select one has the same barcode
                            SelectedTagData.RfidTagRssi     = rssi;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes status 2 and the record's current JSON to the database, so the pairing is stored
        /// together with the queue entry, then mirrors the status on the shown object.
        /// </summary>
        private void queueOneTag(TestTagData tag)
        {
            TestTagDataDb.updateStatusJsonDataById( tag.Id , TestTagData.TestStatus_Queued , tag.JsonData );

            lock ( _lockObject )
            {
                tag.Status                          = TestTagData.TestStatus_Queued;
            }
        }

        /// <summary>
        /// The database moves every paired record to queued and returns them; shown records with
        /// matching Ids get status 2 too, and records not shown change only in the database.
        /// </summary>
        public void queueAllPairedTags()
        {
            var list                                = TestTagDataDb.updatePairedTagsToQueued();

            lock ( _lockObject )
            {
                foreach ( var bd in list )
                {
                    var one = findTagDataById( bd.Id );

                    if ( one != null )
                    {
                        one.Status = TestTagData.TestStatus_Queued;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the shown list from the whole database and keeps each record's last RSSI from
        /// the current list. addDbTagListToUiTagList runs outside the lock because
        /// findRfidRssiOfTagDataById takes the lock itself. The new collection then replaces the
        /// old one by reference.
        /// </summary>
        public void generateDisplayTagDataList()
        {
            // Step 1 : prepare new displayed tag data list
            var dbTagList                           = TestTagDataDb.getAllTagDataList();

            totalTags                               = dbTagList.Count;

            ObservableCollection<TestTagData> uiTagList = new ObservableCollection<TestTagData>();

            addDbTagListToUiTagList( uiTagList , dbTagList );

            // Step 2 : Assign new tag data list to UI display
            lock ( _lockObject )
            {
                tagDataList = uiTagList;
            }

            TestTagPage.showTagsReadCounter( "regenerate list" );
        }

        /// <summary>
        /// Moves a record from 2 to 3 and from no other status, so a late acknowledgement cannot
        /// roll back a record that has already reached 4; unknown Ids are ignored.
        /// </summary>
        public void updateTagDataTestStatusToSent(int id)
        {
            lock(_lockObject)
            {
                var one                                 = findTagDataById(id);

                if ( one == null )
                {
                    return;
                }

                if ( TestTagData.TestStatus_Queued == one.Status)
                {
                    TestTagDataDb.updateStatusById( id , TestTagData.TestStatus_Sent );
                    one.Status                          = TestTagData.TestStatus_Sent;
                }
            }
        }

        /// <summary>
        /// Moves a record to 4 from any other status and returns true only when the status actually
        /// changed, which tells the fetcher whether to redraw the list.
        /// </summary>
        public bool updateTagDataTestStatusToCored( int id, DateTime time)
        {
            lock ( _lockObject )
            {
                var one                                 = findTagDataById( id );

                if ( one == null )
                {
                    return false;
                }

                if ( TestTagData.TestStatus_Cored != one.Status )
                {
                    TestTagDataDb.updateStatusById( id , TestTagData.TestStatus_Cored );
                    one.Status                          = TestTagData.TestStatus_Cored;

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Posts the notification to the main thread when called from a worker, such as the
        /// fetcher's search tasks.
        /// </summary>
        private void OnPropertyChanged( [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null )
        {
            if(MainThread.IsMainThread)
            {
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
            }
            else
            {
                MainThread.BeginInvokeOnMainThread( () => PropertyChanged?.Invoke( this , new PropertyChangedEventArgs( propertyName ) ));
            }

            return;
        }
   
        // Private function does NOT do locking

        private void focusFirstUnPairedTag()
        {
            var tagData                             = findFirstUnPairedTag();

            if(tagData != null)
            {
                SelectedTagData                     = tagData;
            }
        }

        /// <summary>
        /// Linear search by database Id that returns the first match or null; callers hold the
        /// lock.
        /// </summary>
        private TestTagData? findTagDataById(int id)
        {
            int count                               = tagDataList.Count;

            for(int i=0; i< count; i++)
            {
                var bd = tagDataList[i];

                if (bd.Id == id )
                {
                    return bd;
                }
            }

            return null;
        }


        /// <summary>
        /// Walks the first totalTags entries through TagDataList, which takes the lock, and returns
        /// the first in status 0, so queued, sent and cored records are skipped; null when none
        /// remain.
        /// </summary>
        private TestTagData? findFirstUnPairedTag()
        {
            for(int i=0 ; i< totalTags; i++)
            {
                var bd                              = TagDataList[i];

                if(bd.Status == TestTagData.TestStatus_NotPaired)
                {
                    return bd;
                }
            }

            return null;
        }

        /// <summary>
        /// RFID scans are matched against bd_ebid and barcodes against TagId, returning the first
        /// exact match; an empty code finds nothing.
        /// </summary>
        private TestTagData findTagDataByScanCode(string scanCode , bool isRfidCode)
        {
            if(Tools.isEmpty( scanCode))
            {
                return null;
            }

            if(isRfidCode)
            {
                foreach ( var bd in tagDataList )
                {
                    if ( bd.bd_ebid.Equals( scanCode ) )
                    {
                        return bd;
                    }
                }
            }
            else
            {
                foreach ( var bd in tagDataList )
                {
                    if ( bd.TagId.Equals( scanCode ) )
                    {
                        return bd;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Copies the database records into the new list and gives each one the RSSI of the shown
        /// record with the same Id.
        /// </summary>
        private void addDbTagListToUiTagList( ObservableCollection<TestTagData> uiTagList , List<TestTagData> dbTagList )
        {
            int count = dbTagList.Count;

            for ( int i = 0 ; i < count ; i++ )
            {
                var bd                              = dbTagList[i];
                bd.RfidTagRssi                      = findRfidRssiOfTagDataById(bd.Id);
               
                uiTagList.Add( bd );
            }
        }

        /// <summary>
        /// Returns -100 as the signal strength of a record that is not in the current list.
        /// </summary>
        private double findRfidRssiOfTagDataById(int id)
        {
            lock ( _lockObject )
            {
                int count = tagDataList.Count;

                for ( int i = 0 ; i < count ; i++ )
                {
                    var bd                          = tagDataList[i];
                    if ( bd.Id == id )
                    {
                        return bd.RfidTagRssi;
                    }
                }
            }

            return -100;
        }
    }
}
