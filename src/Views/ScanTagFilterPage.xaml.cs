/*
 * Edits a scan filter made of a tag ID pattern and a prefix code, held in static fields and
 * persisted in Preferences. init loads the stored values, and the constructor shows them in a text
 * box and a picker where index 0 means all prefixes and index i+1 maps to rfidPrefixList[i].
 * Saving trims and uppercases the pattern, stores both values, rebuilds ScanTagPage's matched
 * list, refreshes it and closes the modal.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Belbeza.Utils;

namespace Belbeza.Views;

public partial class ScanTagFilterPage : ContentPage
{
    public static string tagIdPattern;
    public static string prefixCode;

    public ScanTagFilterPage()
	{
        InitializeComponent();

        txtSearchTagId.Text = tagIdPattern;

        cbxPrefixList.Items.Clear();
        cbxPrefixList.Items.Add("(All prefixes)");

        // An empty code selects "(All prefixes)"; a code matching no list entry leaves the
        // selection unset.
        if (Tools.isEmpty(prefixCode))
        {
            cbxPrefixList.SelectedIndex = 0;
        }

        for (int i = 0; i < RfidTagPrefix.rfidPrefixList.Count; i++)
        {
            RfidTagPrefix prefix = RfidTagPrefix.rfidPrefixList[i];
            cbxPrefixList.Items.Add(prefix.ToString());

            if (prefix.Code.Equals(prefixCode))
            {
                // Offset by one for the leading "(All prefixes)" entry, so list entry 2 becomes
                // picker index 3.
                cbxPrefixList.SelectedIndex = i + 1;
            }
        }

    }

    public static void init()
    {
        tagIdPattern = Preferences.Default.Get("rfidSearchFilterTagId", "");
        prefixCode = Preferences.Default.Get("rfidSearchFilterPrefixCode", "");
    }

    private async void btnSave_Clicked(object sender, EventArgs e)
    {
        tagIdPattern = Tools.trim(txtSearchTagId.Text);
        if (!Tools.isEmpty(tagIdPattern))
        {
            tagIdPattern = tagIdPattern.ToUpper();
        }
        Preferences.Default.Set("rfidSearchFilterTagId", tagIdPattern);

        int rfidPrefixIndex = cbxPrefixList.SelectedIndex;
        // Both -1 (nothing selected) and 0 clear the prefix filter.
        if (rfidPrefixIndex <= 0)
        {
            prefixCode = "";
		}
		else
		{
			prefixCode = RfidTagPrefix.rfidPrefixList[rfidPrefixIndex-1].Code;
		}
        Preferences.Default.Set("rfidSearchFilterPrefixCode", prefixCode);

        ScanTagPage.viewModel.generateMatchedTagDataList();
        ScanTagPage.refreshListView();

        await Navigation.PopModalAsync();
	}
    private void btnClearTags_Clicked(object sender, EventArgs e)
    {
        ScanTagPage.viewModel.clear();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true suppresses the default back action, so the modal is popped here without
        // awaiting.
        _ = Navigation.PopModalAsync();
        return true; // Prevent default back button action
    }
}
