/*
 * Looks up bale data for a single ID, typed into the manual field or read by a hardware barcode
 * scanner, and shows an alert when the lookup returns an error message. The page registers itself
 * as the app-wide scan listener when it is built, so scans go to the most recently created
 * instance; the other buttons push new pages.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using Newtonsoft.Json.Linq;
using Belbeza.Interfaces;
using Belbeza.Models;
using Belbeza.Repositories;
using Belbeza.ViewModels;


namespace Belbeza.Views;

public partial class QuicScan : ContentPage,BarcodeScanningDeviceListener
{
    public QuicScan()
	{
		InitializeComponent();
       

        // Assigning here replaces any earlier listener, so every new QuicScan, including one
        // pushed by ImageButton_Clicked_1, takes over scan events.
        App.barcodeScanDeviceListener = this;
        this.labTitle.Text = "Hi " + Microsoft.Maui.Storage.Preferences.Default.Get("userName", "");
	
	}
    private async void btnHome_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new Dashboard()));
    }

   

    private async void bntReceive_Clicked(object sender, EventArgs e)
    {
        if (!string.IsNullOrEmpty(this.txtManualRFID.Text))
        {
            List<string> idList = new List<string>();
            idList.Add(this.txtManualRFID.Text);
            getDataByEbaleID(idList);
        }


    }

    public async void getDataByEbaleID(List<string> idList)
    {
        
        // The indicator spins only while the HTTP request is awaited.
        defaultActivityIndicator.IsRunning = true;
        var result = await HttpApiClient.getBaleDataByTagIdList(idList);
        defaultActivityIndicator.IsRunning = false;
        if (result is JArray)
        {
            
        } 
        else
        {
            // Any result that is not a JArray is treated as the error message text.
            string erMessage = (string)result;
            await Application.Current.MainPage.DisplayAlert("Error Message", erMessage, "Cancel");
        }

       
    }

    private async void ImageButton_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new Receive()));
    }

    private async void ImageButton_Clicked_1(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new QuicScan()));
    }

    public void OnBarcodeScan(string barcode)
    {
        // Newlines are stripped from the scanned value, so "AB12\n" is sent as "AB12".
        barcode = barcode.Replace("\n", "");
        List<string> idList = new List<string>();
        idList.Add(barcode);
        getDataByEbaleID(idList);
    }

    private void btnBarcodeScan_Clicked(object sender, EventArgs e)
    {
        BarcodeScannerConnector.SoftScanTrigger();
    }

    private async void btnSettings_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new SettingsPage()));
    }
}
