using Android.App;
using Belbeza.Interfaces;
using Belbeza.Models;
using Belbeza.Repositories;
namespace Belbeza.Views;

public partial class Receive : ContentPage, BarcodeScanningDeviceListener

{
    public Receive()
    {
        InitializeComponent();
        // Stores this page in the app-wide listener field, so barcode scans are routed to the
        // Receive page that was constructed most recently.
        App.barcodeScanDeviceListener = this;
    }


    private async void btnHome_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new Dashboard()));
    }

    private async void bntReceive_Clicked(object sender, EventArgs e)
    {
        // Both a null and an empty entry stop the lookup and show an alert instead.
        if (String.IsNullOrEmpty(txtHardwareID.Text))
        {
            await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error Message", "Please Enter Hardware ID", "Cancel");
        }
        else
        {
            List<string> tagIdList = new List<string>();
            tagIdList.Add(txtHardwareID.Text);
            await getDataByEbaleID(tagIdList);
        }
    }


    public async void OnBarcodeScan(string barcode)
    {
        // Removes every newline anywhere in the scanned text, so "ABC\n" is looked up as "ABC".
        barcode = barcode.Replace("\n", "");
        List<string> tagIdList = new List<string>();
        tagIdList.Add(barcode);
        await getDataByEbaleID(tagIdList);
    }

    public async Task<int> getDataByEbaleID(List<string> idList)
    {
        // The activity indicator runs only while the HTTP lookup is awaited.
        defaultActivityIndicator.IsRunning = true;
        var returnVal = await HttpApiClient.getBaleDataByTagIdList(idList);
        defaultActivityIndicator.IsRunning = false;
        // Any result that is not a JSON array is treated as error text; if it is not a string, the
        // alert receives null.
        if (!(returnVal is Newtonsoft.Json.Linq.JArray))
        {
            var strErrorMessage = returnVal as string;
            await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error Message", strErrorMessage, "Cancel");

        }
        // Returns 0 in every case, whatever the lookup produced.
        return 0;
    }

    private async void ImageButton_Clicked(object sender, EventArgs e)
    {
        // Constructing the new Receive page re-registers the scan listener to that page.
        await Navigation.PushAsync(new NavigationPage(new Receive()));
    }

    private async void ImageButton_Clicked_1(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new QuicScan()));
    }
}
