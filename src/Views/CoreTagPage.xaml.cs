/*
 * Collects barcode and RFID tag reads and shows them as a list of tags. The page registers itself
 * on App as the listener for both devices and passes each read to a static
 * CoreTagDataListViewModel, which is created once and kept for later instances of the page. The
 * static `me` field points to the newest page, so the static helpers can update its title and
 * bindings from anywhere. The view model starts fetching data in the constructor and stops on a
 * back press or when the page goes away without a modal on top. Scrolling, taps and drag-and-drop
 * on list items are passed to a CoreTagDataListViewDir bound to the same list and view model.
 */
using Belbeza.Repository;
using Belbeza.Models;
using Belbeza.Utils;
using Belbeza.Interfaces;
using Belbeza.ViewModels;
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using System.Net.NetworkInformation;

namespace Belbeza.Views;


public partial class CoreTagPage : ContentPage, BarcodeScanningDeviceListener, RfidReaderDeviceListener
{
    /// <summary>
    /// Set to each newly built page; the static helpers below use it, so they need a page to have
    /// been constructed first.
    /// </summary>
    public static CoreTagPage me;
    /// <summary>
    /// Static, so scanned tags and counters stay when the page is built again; only the first
    /// construction creates it.
    /// </summary>
    public static CoreTagDataListViewModel viewModel;
    CoreTagDataListViewDir dir;

    public CoreTagPage()
	{
		InitializeComponent();
        me = this;
        // Puts the reader into this page's mode before the page takes over the device callbacks
        // below.
        RfidReaderUtils.setReaderToCoreTagMode(this);

        // These assignments replace any listener set earlier, so reads go only to this page from
        // now on.
        App.barcodeScanDeviceListener = this;
        App.rfidReaderDeviceListener=this;

        CoreTagFilterPage.init();
        if (viewModel == null)
        {
            viewModel = new CoreTagDataListViewModel();
        }
        // Rebuilds the display list before binding, so a reused view model shows current data.
        viewModel.generateDisplayTagDataList();
        this.BindingContext = viewModel;

        dir = new CoreTagDataListViewDir(lstTagData, viewModel);
        viewModel.startFetchingData();

    }

    protected override bool OnBackButtonPressed()
    {
        viewModel.stopFetchingData();
        // False lets the default back navigation go ahead once fetching has stopped.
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

    private async void btnQueueTagList_Clicked(object sender, EventArgs e)
    {
        // With no active tags there is nothing to send, so the button does nothing.
        if (viewModel.totalActiveTags < 1)
        {
            return;
        }
        if (CoreTagFilterPage.confirmQueueTag)
        {
            if (!await DisplayAlert("Send tags to server", "All tags will be sent to server. Do you want to continue ?", "Continue", "Cancel"))
            {
                return;
            }
        }
        viewModel.queueAllScannedTags();
        refreshListView();
    }

   
    private async void btnSearchFilter_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new CoreTagFilterPage());
    }

    public void OnBarcodeScan(string barcode)
    {
        // A barcode has no signal strength, so the fixed value -100 is passed where RFID reads
        // pass Data_rssi.
        viewModel.addScannedTag(barcode, -100);
    }

    public void OnRfidTagRead(RfidTagData data)
    {
        viewModel.addScannedTag(data.EPC, data.Data_rssi);
    }



    #region search tag
    private void btnCheckData_Clicked(object sender, EventArgs e)
    {
        string s = txtManualRFID.Text;
        if (Tools.isEmpty(s))
        {
            return;
        }
        txtManualRFID.Text = "";
        // Only the part after the prefix is typed, so the default prefix code is put in front;
        // typing 1234 adds that code followed by 1234.
        s = RfidTagPrefix.defaultRfidTagPrefix.Code + s;
        viewModel.addScannedTag(s, -100);

    }
    #endregion

    public static void showTagsReadCounter(string statusText)
    {
        // Device callbacks can come in on a background thread, so the title label is updated on
        // the main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            me.doShowTagsReadCounter(statusText);
        });

    }

    public static void refreshListView()
    {
        // Setting the same object again would not refresh the bindings, so clearing it first makes
        // every binding read its values again.
        me.BindingContext = null;
        me.BindingContext = viewModel;
    }

    private void lstTagData_Scrolled(object sender, ItemsViewScrolledEventArgs e)
    {
        dir.listViewScrolled(e.FirstVisibleItemIndex, e.LastVisibleItemIndex, e.VerticalDelta);
    }

    private void refTagData_Refreshing(object sender, EventArgs e)
    {
        refTagData.IsRefreshing = true;
        // Each pull-to-refresh raises the count by one page size; with a page size of 50, two
        // pulls add 100 extra tags to the list.
        viewModel.totalExtraCoreTagRequested += CoreTagFilterPage.coreTagPageSize;
        viewModel.generateDisplayTagDataList();
        refreshListView();
        refTagData.IsRefreshing = false;
    }

    private async void btnViewImageButton_Clicked(object sender, EventArgs e)
    {
        CoreTagData tag = (sender as Element).BindingContext as CoreTagData;
        if (tag != null)
        {
            await Navigation.PushModalAsync(new CoreTagDetailsPage(tag));
        }
    }

    private async void btnDeleteImageButton_Clicked(object sender, EventArgs e)
    {
        CoreTagData tag = (sender as Element).BindingContext as CoreTagData;
        if (tag == null)
        {
            return;
        }

        if (CoreTagFilterPage.confirmDeleteTag)
        {
            if (!await this.DisplayAlert("Delete tag", "Tag[" + tag.ScanCode + "] will be deleted.\n Do you want to continue ?", "Continue", "Cancel"))
            {
                return;
            }
        }

        viewModel.deleteTag(tag);
        refreshListView();
    }
    private void ItemTapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        CoreTagData item = (sender as Element).BindingContext as CoreTagData;
        dir.itemSelected(item);
    }

    private void ItemDragGestureRecognizer_DragStarting(object sender, DragStartingEventArgs e)
    {
        CoreTagData item = (sender as Element).BindingContext as CoreTagData;
        dir.dragDropDragStarted(item);
    }


    private void ItemDropGestureRecognizer_DragLeave(object sender, DragEventArgs e)
    {
        CoreTagData item = (sender as Element).BindingContext as CoreTagData;
        dir.dragDropDragLeave(item);
    }

    private void ItemDropGestureRecognizer_DragOver(object sender, DragEventArgs e)
    {
        CoreTagData item = (sender as Element).BindingContext as CoreTagData;
        // The position is taken relative to the list, so the director can compare it with the
        // list's own coordinates.
        double y = e.GetPosition(lstTagData).Value.Y;
        dir.dragDropDragOver(item, y);
    }

    private void ItemDropGestureRecognizer_Drop(object sender, DropEventArgs e)
    {
        CoreTagData item = (sender as Element).BindingContext as CoreTagData;
        dir.dragDropDropTo(item);
    }

    private void ItemDragGestureRecognizer_DropCompleted(object sender, DropCompletedEventArgs e)
    {
        // draging is completed
        dir.dragDropDropCompleted();
    }

    #region helper methods

    private void doShowTagsReadCounter(string statusText)
    {
        // Builds a title such as "12 tags (reading)" from the view model's active count and the
        // status text passed in.
        labTitle.Text = Tools.toString(viewModel.totalActiveTags) + " tags (" + statusText + ")";
    }

    #endregion






}
