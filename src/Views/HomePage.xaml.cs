/*
 * Shows the home menu: the title greets the stored user name, and each tapped button pushes
 * another page onto the current navigation stack.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;

namespace Belbeza.Views;

public partial class HomePage : ContentPage
{
    public HomePage()
    {
        InitializeComponent();
        // Reads the "userName" preference with an empty-string fallback, so with nothing saved the
        // title reads "Hi ".
        lblTitle.Text = string.Format("Hi {0}", Preferences.Default.Get("userName", ""));
    }
    private async void btnReceive_Tapped(object sender, TappedEventArgs e)
    {
        // Each target page is wrapped in its own new NavigationPage before being pushed, as in the
        // handlers below.
        await Navigation.PushAsync(new NavigationPage(new TestTagPage()));

    }
    private async void btnDelivery_Tapped(object sender, TappedEventArgs e)
    {
    }
    private async void btnLocateTag_Tapped(object sender, TappedEventArgs e)
    {
    }
    private async void btnCoreCapture_Tapped(object sender, TappedEventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new CoreTagPage()));
    }
    private async void btnSearchTag_Tapped(object sender, TappedEventArgs e)
    {
       await Navigation.PushAsync(new NavigationPage(new ScanTagPage()));
    }
    private async void btnSettings_Tapped(object sender, TappedEventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new SettingsPage()));

    }
    private async void btnLogout_Tapped(object sender, TappedEventArgs e)
    {
        await Navigation.PushAsync(new NavigationPage(new LoginPage()));
    }
    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the press as handled, so the hardware back button never leaves this
        // page.
        return true;

    }

}
