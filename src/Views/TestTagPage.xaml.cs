/*
 * Receive page for pairing bales: it registers itself with App as the listener for barcode scans
 * and RFID reads, and passes each one to the shared TestTagDataListViewModel through setScanData,
 * along with the auto-queue mode held by its TestTagDataListViewDir. The view model lives in a
 * static field, so it and its list outlive any one page. The list is generated only when the first
 * page is built. Fetching starts in the constructor and stops on back or when the page disappears.
 * The static helpers act on the page constructed last, so that they can update the title counter
 * or rebind the list.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using Belbeza.Interfaces;
using Belbeza.Utils;
using Belbeza.ViewModels;


namespace Belbeza.Views
{
    /// <summary>
    /// Receive: finds bales by internal reference number or purchase account and pairs each scan
    /// with the selected bale.
    /// </summary>
    public partial class TestTagPage : ContentPage, BarcodeScanningDeviceListener, RfidReaderDeviceListener
    {
        /// <summary>
        /// Set by each constructor to the newest page; showTagsReadCounter and refreshListView go
        /// through it, so a page must have been constructed before either is called.
        /// </summary>
        private static TestTagPage me;

        public static TestTagDataListViewModel viewModel;

        private TestTagDataListViewDir dir;

        public TestTagPage()
        {
            InitializeComponent();

            me = this;

            // Listening for Barcode Device Scan
            App.barcodeScanDeviceListener = this;

            // Listening for Rfid TAG read
            App.rfidReaderDeviceListener = this;

            // Only the first page creates the view model and fills its display list; later pages
            // reuse the static one with whatever list it holds.
            if (viewModel == null)
            {
                viewModel = new TestTagDataListViewModel();
                viewModel.generateDisplayTagDataList();
            }
            BindingContext = viewModel;

            dir = new TestTagDataListViewDir(viewModel);
            chkAutoQueue.IsToggled = dir.autoQueueMode;
            chkConfirmQueue.IsToggled = dir.confirmQueueTag;

            showTagsReadCounter("init");

            viewModel.startFetchingData();
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.stopFetchingData();
            return false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.stopFetchingData();
        }

        // Barcode Callback
        public void OnBarcodeScan(string barcode)
        {
            // Unlike the RFID callback, this passes false and a fixed -100 where the read's RSSI
            // goes; the returned task is discarded, so the callback returns without waiting for
            // it.
            _ = viewModel.setScanData(barcode, false, -100, dir.autoQueueMode);
        }

        // RFID Tag Callback
        public void OnRfidTagRead(RfidTagData data)
        {
            _ = viewModel.setScanData(data.EPC, true, data.Data_rssi, dir.autoQueueMode);
        }

        public static void showTagsReadCounter(string statusText)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                me.doShowTagsReadCounter(statusText);
            });
        }

        /// <summary>
        /// Setting null and then the same view model makes every binding on the page read its
        /// source again; assigning the unchanged object alone would be ignored by BindingContext.
        /// </summary>
        public static void refreshListView()
        {
            me.BindingContext = null;
            me.BindingContext = viewModel;
        }

        void btnSearchByIrn_Clicked(object sender, EventArgs e)
        {
            string text = Tools.trim(txtSearchByIrn.Text);
            // Text that is empty after trimming starts no search; otherwise the text is kept on
            // dir before the view model searches with it.
            if (Tools.isEmpty(text)) return;

            dir.searchByIrnText = text;
            viewModel.searchTagDataByInternalReferenceNumber(text, dir);
        }

        void btnSearchByPacc_Clicked(object sender, EventArgs e)
        {
            string text = Tools.trim(txtSearchByPacc.Text);
            if (Tools.isEmpty(text)) return;

            dir.searchByPaccText = text;
            viewModel.searchTagDataByPurchaseAccount(text, dir);
        }

        void chkAutoQueue_Toggled(object sender, ToggledEventArgs e)
        {
            dir.autoQueueMode = e.Value;
        }

        void chkConfirmQueue_Toggled(object sender, ToggledEventArgs e)
        {
            dir.confirmQueueTag = e.Value;
        }

        async void btnQueueTagList_Clicked(object sender, EventArgs e)
        {
            // With no bales listed there is nothing to queue, so no prompt is shown.
            if (viewModel.totalTags < 1)
            {
                return;
            }
            if (dir.confirmQueueTag)
            {
                // DisplayAlert yields true only for Continue; Cancel leaves the list as it is.
                if (!await DisplayAlert("Send bales to server", "All paired bales will be sent to server. Do you want to continue ?", "Continue", "Cancel"))
                {
                    return;
                }
            }
            viewModel.queueAllPairedTags();
            refreshListView();
        }

        void ItemSwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            // Item swipe started
            SwipeView swipeView = sender as SwipeView;
            dir.swipeViewSwipeStarted(swipeView);
        }

        private void doShowTagsReadCounter(string statusText)
        {
            // Reached on the main thread through showTagsReadCounter; with 12 bales and status
            // "init" the title reads "12 bales (init)".
            labTitle.Text = Tools.toString(viewModel.totalTags) + " bales (" + statusText + ")";
        }
    }
}
