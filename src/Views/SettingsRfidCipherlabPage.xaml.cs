/*
 * Loads two RFID tag power levels from saved preferences into sliders when the page is built.
 * Saving copies the slider values back into the static fields and preferences, then closes the
 * modal page.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using Belbeza.Utils;

namespace Belbeza.Views;
public partial class SettingsRfidCipherlabPage
{
    public static int SearchTagPowerLevel = 27;
    public static int CoreTagPowerLevel = 15;
    public SettingsRfidCipherlabPage()
	{
		InitializeComponent();
        // Levels are stored as strings, and the fallback text matches the field defaults, so a
        // first run shows 27 and 15.
        SearchTagPowerLevel = Tools.toInt(Preferences.Default.Get<string>("rfidCipherLabSearchTagPowerLevel", "27"));
        sldSearchTagPower.Value = SearchTagPowerLevel;
        CoreTagPowerLevel = Tools.toInt(Preferences.Default.Get<string>("rfidCipherLabCoreTagPowerLevel", "15"));
        sldCoreTagPower.Value = CoreTagPowerLevel;
    }

    private void btnSave_Clicked(object sender, EventArgs e)
    {
        SearchTagPowerLevel = sldSearchTagPower.Value;
        Preferences.Default.Set("rfidCipherLabSearchTagPowerLevel", Tools.toString(SearchTagPowerLevel));
        CoreTagPowerLevel = sldCoreTagPower.Value;
        Preferences.Default.Set("rfidCipherLabCoreTagPowerLevel", Tools.toString(CoreTagPowerLevel));
        _ = Navigation.PopModalAsync();
    }
    protected override bool OnBackButtonPressed()
    {
        _ = Navigation.PopModalAsync();
        // Returning true stops the default back handling, and the page closes itself as a modal
        // instead.
        return true;
    }
}
