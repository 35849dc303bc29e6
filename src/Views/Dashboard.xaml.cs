/*
 * Greets the user by the saved name and pushes settings, quick scan, home or login pages, each
 * wrapped in a new NavigationPage; logout wipes stored preferences first.
 */
using Microsoft.Maui.Animations;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
namespace Belbeza.Views;

public partial class Dashboard : ContentPage
{
	public Dashboard()
	{
		InitializeComponent();
		// With no saved "userName" the default is an empty string, so the title reads just "Hi ".
		lblTitle.Text = "Hi " + Preferences.Default.Get<string>("userName", "", null);

    }
    private async void btnSettings_Tapped(object sender, EventArgs e)
	{
		await Navigation.PushAsync(new NavigationPage(new SettingsPage()));
	}

	private async void btnReceive_Tapped(object sender, EventArgs e)
	{

	}


    private async void btnQuickScan_Tapped(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new QuicScan()));
    }

   


    private async void btnHome_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new Dashboard()));
    }
    private async void btnLogout_Clicked(object sender, EventArgs e)
    {
        // Clears every stored preference, the saved user name included, before the login page is
        // shown.
        Preferences.Clear();
        await Navigation.PushAsync(new NavigationPage(new LoginPage()));
    }
}
