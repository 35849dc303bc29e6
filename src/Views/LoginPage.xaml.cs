/*
 * Handles the login screen: it checks that an id and password were entered, saves the id and
 * optionally the password, then calls the HTTP login. Only an empty result from that call counts
 * as success. On success it initializes the tag database and reader, then opens the home page. On
 * load it refills the fields from saved preferences and secure storage.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Belbeza.Utils;
using Belbeza.Repositories;

namespace Belbeza.Views;

public partial class LoginPage : ContentPage
{
	public LoginPage()
	{
		InitializeComponent();
		HttpApiClient.restoreDefaultValues();
	}

    private async void Button_Clicked(object sender, EventArgs e)
    {
		string loginId = txtLoginId.Text;
		string password = txtPassword.Text;
		if (Tools.isEmpty(loginId)) {
			await Application.Current.MainPage.DisplayAlert("Login failed", "Please Enter Login Id","Okay", "Cancel");
			return;
		}
        if (Tools.isEmpty(password))
        {
            await Application.Current.MainPage.DisplayAlert("Login failed", "Please Enter Password", "Okay", "Cancel");
            return;
        }
        if (Tools.checkNetworkDisconnected(this)) {
			return;
		}
        defaultActivityIndicator.IsRunning = true;
        Device.BeginInvokeOnMainThread(() =>
        {
            this.IsBusy = true;
        });
		Preferences.Default.Set("UserName", loginId);
		
        if (chkRememberMe.IsChecked)
        {
            //remember login
			await SecureStorage.Default.SetAsync("Password", password);
			// Keeps only the secure-storage copy of the password; the load handler reads the plain
			// preference only when secure storage returns null.
			Preferences.Default.Remove("Password");
            Preferences.Default.Set("rememberPassword", "true");

        }
        else
        {
            //don't remember login
            Preferences.Default.Set("rememberPassword", "false");
        }
        // A non-empty return is the error text shown in the alert; an empty one leads on to the
        // home page.
        String ret = await HttpApiClient.userLogin(loginId, password);
		if (!Tools.isEmpty(ret)) {                        
            Device.BeginInvokeOnMainThread(() =>
			{
                this.IsBusy = false;
            });
            defaultActivityIndicator.IsRunning = false;
            await Application.Current.MainPage.DisplayAlert("Login failed", ret, "Cancel");

        }
        else {
			Device.BeginInvokeOnMainThread(() =>
			{
				this.IsBusy = false;
            });
			defaultActivityIndicator.IsRunning = false;
			// Both stores are initialized only after a successful login and before HomePage is
			// built.
			TagDatabase.init();
            RfidReaderUtils.init();

			await this.Navigation.PushAsync(new NavigationPage(new HomePage()));
        }
	}

	private async void ContentPage_Loaded(object sender, EventArgs e)
	{
		txtLoginId.Text = Preferences.Default.Get<string>("UserName", "");
		// The default "true" means that, with no saved choice, the page still tries to restore a
		// stored password.
		var isRemember = Preferences.Default.Get<string>("rememberPassword", "true");
		if (Tools.toBoolean(isRemember, true))
		{
			txtPassword.Text = await SecureStorage.Default.GetAsync("Password")
				?? Preferences.Default.Get<string>("Password", string.Empty);
        }
        else
        {
            txtPassword.Text = "";
		}
	}

	protected override bool OnBackButtonPressed()
	{
		// Returning true consumes the back press, so the user can't leave this page with the back
		// button.
		return true;
	}

    private async void testConnection() {
		try
		{
            HttpClient client = new HttpClient();
			
			var url = "https://api.example/swagger";
			var response = await client.GetAsync(url);

			await DisplayAlert(response.StatusCode.ToString(), response.Content.ToString(), "Ok");
        }
		catch (Exception ex)
		{
			await DisplayAlert(ex.GetType().FullName, ex.ToString(), "Ok");
		}
    }
}
