/*
 * Keeps the on-screen list of scanned tags in step with the local tag database and with bale
 * records returned by the server. addScannedTag normalises each scan and writes new codes to the
 * database. A new code is listed only if it passes the filter page's current pattern and prefix,
 * while a repeat scan only refreshes the signal strength of its listed entry.
 * updateFetchedBaleDataList swaps listed entries for server records with the same scan code. The
 * ScanTagDataFetcher built in the constructor is started and stopped through this model. The tag
 * counters are static, so all instances share them, and a private lock guards the list and
 * counters.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Belbeza.Models;
using Belbeza.Utils;
using Belbeza.Views;

namespace Belbeza.ViewModels
{
    public class ScanTagDataListViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<ScanTagData> tagDataList;
        /// <summary>
        /// Guards tagDataList and the counters, since the list is touched both from the UI and from
        /// background callers such as updateFetchedBaleDataList.
        /// </summary>
        private object _lockObject = new object();
        private ScanTagData selectedTagData;
        private ScanTagDataFetcher dataFetcher;

        /// <summary>
        /// Static, so every instance shares these counts and constructing a new view model resets
        /// them; totalTags counts listed entries and totalValidTags counts entries with status 1 or
        /// replaced by server records.
        /// </summary>
        public static int totalTags         = 0;
        public static int totalValidTags    = 0;

        public ScanTagDataListViewModel()
        {
            tagDataList = new ObservableCollection<ScanTagData>();
            totalTags       = 0;
            totalValidTags  = 0;

            dataFetcher = new ScanTagDataFetcher(this);
        }

        /// <summary>
        /// Clears the highlight on the previous entry before switching, then raises the change
        /// notification and highlights the new entry.
        /// </summary>
        public ScanTagData SelectedTagData
        {
            get => selectedTagData;
            set
            {
                if( selectedTagData != null )
                {
                    selectedTagData.IsSelected = false;
                }

                selectedTagData = value;

                OnPropertyChanged(nameof(SelectedTagData));
                selectedTagData.IsSelected = true;
            }
        }

        /// <summary>
        /// Starts background fetching and drops the selection so the list shows no highlighted
        /// entry; the backing field is cleared directly, so no change notification is raised.
        /// </summary>
        public void startFetchingData()
        {
            dataFetcher.startFetching();

            if(selectedTagData != null)
            {
                selectedTagData.IsSelected = false;
            }

            selectedTagData = null;
        }

        /// <summary>
        /// Stops fetching and removes the highlight, but unlike startFetchingData it keeps the
        /// selection referenced.
        /// </summary>
        public void stopFetchingData()
        {
            dataFetcher.stopFetching();

            if(selectedTagData != null)
            {
                selectedTagData.IsSelected = false;
            }
        }

        /// <summary>
        /// The lock covers only reading the reference, which generateMatchedTagDataList can replace
        /// with a whole new collection.
        /// </summary>
        public ObservableCollection<ScanTagData> TagDataList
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
        /// Linear search by exact, case-sensitive match that returns the first hit or null; callers
        /// pass the trimmed, uppercased form that addScannedTag stores.
        /// </summary>
        private ScanTagData findTagDataByScanCode( string scanCode )
        {
            foreach ( var v in tagDataList )
            {
                if ( v.ScanCode.Equals( scanCode ) )
                {
                    return v;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as findTagDataByScanCode but returns the position, so an entry can be
        /// replaced in place; -1 when no entry matches.
        /// </summary>
        private int findIndexOfTagDataByScanCode( string scanCode )
        {
            int count = tagDataList.Count;

            for ( int i = 0; i < count; i++ )
            {
                if ( tagDataList[i].ScanCode.Equals( scanCode ) )
                {
                    return i;
                }
            }

            return -1;
        }

        public void addScannedTag( string scanCode , double rssi)
        {
            if ( Tools.isEmpty( scanCode ) )
            {
                return;
            }

            // Normalises the code, so " e200ab " and "E200AB" are treated as one tag in both the
            // database and the list.
            scanCode = scanCode.Trim().ToUpper();

            if ( ScanTagDataDb.scanCodeExists( scanCode ) ) // if tag is already in Database, update RSSI
            {
                lock ( _lockObject )
                {
                    var bd = findTagDataByScanCode( scanCode ); // try to find tagData in Phone memory

                    if ( bd != null )
                    {
                        bd.RfidTagRssi = rssi;
                    }
                }
            }
            else
            {
                // Only codes not yet in the database reach this insert, so each code is stored
                // once, and the record returned by the insert is the one that gets listed.
                var newScannedBale = ScanTagDataDb.addScannedTagData( scanCode , rssi ); // Add tag to Phone DB

                // A code that fails the current filter is still stored, so it can appear later
                // when generateMatchedTagDataList rebuilds the list with a different filter.
                if( newScannedBale.matchFilter(ScanTagFilterPage.tagIdPattern, ScanTagFilterPage.prefixCode))
                {
                    lock ( _lockObject )
                    {
                        tagDataList.Add( newScannedBale );
                        // Counts only listed tags, not every stored one.
                        totalTags++;
                    }
                }
            }

            ScanTagPage.showTagsReadCounter("addTag");
        }

        /// <summary>
        /// Empties both the database and the displayed list and resets both counters, then updates
        /// the counter display.
        /// </summary>
        public void clear()
        {
            ScanTagDataDb.deleteAllTags();

            lock ( _lockObject )
            {
                tagDataList.Clear();
                totalTags = 0;
                totalValidTags = 0;
            }

            ScanTagPage.showTagsReadCounter("clear");
        }

        /// <summary>
        /// Rebuilds the list from the database with the filter page's current pattern and prefix
        /// and recomputes both counters from the result. For example, five matches with two at
        /// status 1 give totalTags 5 and totalValidTags 2. The new collection is filled outside the
        /// lock and swapped in by reference.
        /// </summary>
        public void generateMatchedTagDataList()
        {
            // Step 1 : prepare new displayed tag data list
            var dbTagList                       = ScanTagDataDb.searchScanTagDataByFilter(ScanTagFilterPage.tagIdPattern, ScanTagFilterPage.prefixCode);

            int count                           = 0;
            int validCount                      = 0;
            ObservableCollection<ScanTagData> uiTagList = new ObservableCollection<ScanTagData>();

            foreach( var bd in dbTagList ) // db list contains only filtered items
            {
                uiTagList.Add(bd);

                if ( bd.Status == ScanTagData.Status_Valid )
                {
                    validCount++;
                }

                count++;
            }

            totalTags                           = count;
            totalValidTags = validCount;

            //  Step 2 : Assign new tag data list to UI display
            lock ( _lockObject )
            {
                this.tagDataList                = uiTagList;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on the main thread; from a background thread the call is posted,
        /// so handlers run after this method returns.
        /// </summary>
        private void OnPropertyChanged( [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null )
        {
            if ( MainThread.IsMainThread )
            {
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
            }
            else
            {
                MainThread.BeginInvokeOnMainThread( () => PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) ) );
            }

            return;
        }

        /// <summary>
        /// For each server record whose scan code is listed, replaces the listed object with the
        /// server object and carries over the locally measured RSSI so the signal strength survives
        /// the swap.
        /// </summary>
        public void updateFetchedBaleDataList(Dictionary<string, ScanTagData> serverTagList)
        {
            lock ( _lockObject )
            {
                foreach ( var bd in serverTagList.Values )
                {
                    var index = findIndexOfTagDataByScanCode( bd.ScanCode );

                    if ( index >= 0 )
                    {
                        bd.RfidTagRssi          = tagDataList[index].RfidTagRssi;
                        
                        
                        tagDataList[index]      = bd;
                        // Each replaced entry adds one to the valid count; server records whose
                        // codes are not listed are ignored and not counted.
                        totalValidTags++;
                    }
                }
            }

            // The message carries how many records the server returned, whether or not they
            // matched.
            ScanTagPage.showTagsReadCounter( "return:" + serverTagList.Count.ToString() );
            return;
        }
    }
}
