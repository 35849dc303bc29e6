/*
 * Collects tag codes from barcode scans, RFID reads and manual entry into one static view model
 * that the page binds to, and shows a running total and verified count in the title. The
 * constructor registers the page as the app's single barcode and RFID listener, creates the view
 * model only the first time, then starts data fetching. Static helpers reach the page through the
 * last constructed instance, so they need a constructed page. Fetching stops on back press or when
 * the page is left by any route other than a modal page covering it.
 */
using System.Linq;
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

using Belbeza.Models;
using Belbeza.Interfaces;
using Belbeza.Utils;
using Belbeza.ViewModels;


namespace Belbeza.Views
{
    public partial class ScanTagPage : ContentPage, BarcodeScanningDeviceListener, RfidReaderDeviceListener
    {
        /// <summary>
        /// Latest constructed page; the static helpers dereference it, so calling them before any
        /// page is built fails on null.
        /// </summary>
        private static ScanTagPage me;

        /// <summary>
        /// Survives across page instances, so a rebuilt page rebinds to the tags already collected.
        /// </summary>
        public static ScanTagDataListViewModel viewModel;

        private ScanTagDataListViewDir dir;

        public ScanTagPage()
        {
            InitializeComponent();

            me = this;

            // Each listener slot holds one object, so the newest page replaces any earlier one and
            // receives all later scans.
            RfidReaderUtils.setReaderToSearchTagMode(this);

            // Listening for Barcode Device Scan
            App.barcodeScanDeviceListener = this;

            // Listening for Rfid TAG read
            App.rfidReaderDeviceListener = this;

            ScanTagFilterPage.init();

            if (viewModel == null)
            {
                viewModel = new ScanTagDataListViewModel();
                // Runs only when the view model is first created, not on later page constructions.
                viewModel.generateMatchedTagDataList();
            }
            BindingContext = viewModel;

            dir = new ScanTagDataListViewDir(viewModel);

            showTagsReadCounter("init");

            // Started last, after binding and the initial counter text are in place.
            viewModel.startFetchingData();
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.stopFetchingData();
            // False lets the default back navigation continue after fetching has stopped.
            return false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // A modal page on top only covers this page; any other way out leaves it.
            if (Navigation.ModalStack.Count == 0)
            {
                viewModel.stopFetchingData();
            }
        }

        async void btnViewTag_Clicked(object sender, System.EventArgs e)
        {
            if (viewModel.SelectedTagData == null) return;

            await Navigation.PushModalAsync(new ScanTagDetailsPage(viewModel.SelectedTagData));
        }

        async void btnSearchFilter_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new ScanTagFilterPage());
        }

        // Barcode Callback
        public void OnBarcodeScan(string barcode)
        {
            viewModel.addScannedTag(barcode, -100);
        }

        // RFID Tag Callback
        public void OnRfidTagRead(RfidTagData data)
        {
            viewModel.addScannedTag(data.EPC, data.Data_rssi);
        }

        public static void showTagsReadCounter(string statusText)
        {
            // Callers can run on any thread; the label is only touched on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                me.doShowTagsReadCounter(statusText);
            });
        }

        public static void refreshListView()
        {
            // Assigning the same object again would not refresh bindings, so clearing first forces
            // every binding to re-read the view model.
            me.BindingContext = null;
            me.BindingContext = viewModel;
        }

        void bntCheckData_Clicked(object sender, System.EventArgs e)
        {
            string txtTag = txtManualRFID.Text;
            if (Tools.isEmpty(txtTag)) return;

            txtManualRFID.Text = "";
            // The default prefix code is prepended, so prefix "AB" and typed "123" give "AB123".
            txtTag = RfidTagPrefix.defaultRfidTagPrefix.Code + txtTag;
            viewModel.addScannedTag(txtTag, -100);

        }


        void lstTagData_SelectionChanged(System.Object sender, Microsoft.Maui.Controls.SelectionChangedEventArgs e)
        {
            // Update the current selection

            ScanTagData selectedItem = e.CurrentSelection.FirstOrDefault() as ScanTagData;
            dir.selectSelectionChanged(selectedItem);
        }

        void ItemSwipeView_SwipeStarted(System.Object sender, Microsoft.Maui.Controls.SwipeStartedEventArgs e)
        {
            // Item swipe started
            SwipeView swipeView = sender as SwipeView;
            dir.swipeViewSwipeStarted(swipeView);
        }

        async void ItemSwipeViewFocusItem_Invoked(object sender, System.EventArgs e)
        {
            // The swipe item's binding context is the row's tag; when it is not a tag, nothing
            // opens.
            ScanTagData item = (sender as Microsoft.Maui.Controls.SwipeItem).BindingContext as ScanTagData;
            if (item != null)
            {
                await Navigation.PushModalAsync(new ScanTagDetailsPage(item));
                return;
            }

        }

        private void doShowTagsReadCounter(string statusText)
        {
            // With 12 total, 9 valid and status "init", the title reads "12 tags 9 verified
            // (init)".
            labTitle.Text = Tools.toString(ScanTagDataListViewModel.totalTags)
                + " tags "
                + Tools.toString(ScanTagDataListViewModel.totalValidTags)
                + " verified ("
                + statusText
                + ")";
        }


    }

}
