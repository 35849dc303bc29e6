/*
 * Settings screen that shows shared static settings in pickers and writes each new choice back to
 * them. The constructor fills the pickers from the static lists and current values held by
 * HttpApiClient, RfidTagPrefix and RfidReaderUtils. Each selection handler then updates the
 * matching static value, and the database choice is also saved through saveDefaultValues.
 */
using Belbeza.Repositories;
using Belbeza.Utils;

namespace Belbeza.Views;

public partial class SettingsPage : ContentPage
{

   

    public SettingsPage() {
        InitializeComponent();

        labHardwareId.Text = HttpApiClient.hardwareId;

        //databaseID
        cbxDatabase.ItemsSource = HttpApiClient.databaseList;
        // The saved database key is looked up in the list; a negative result leaves the picker
        // with no selection.
        int idx = Tools.findIndexOfKeyInList(HttpApiClient.databaseId, HttpApiClient.databaseList);
        if (idx >= 0) { 
            cbxDatabase.SelectedIndex = idx;
        }


        //Prefix
        cbxPrefixList.Items.Clear();

        for (int i=0;i<RfidTagPrefix.rfidPrefixList.Count;i++) { 
           RfidTagPrefix prefix = RfidTagPrefix.rfidPrefixList[i];
           cbxPrefixList.Items.Add(prefix.ToString());
            // If several prefixes are flagged default, the last one in the list ends up selected.
            if (prefix.IsDefault) {
                cbxPrefixList.SelectedIndex = i;
            }
        }

        //RFID reader
        cbxRfidReaderList.ItemsSource = RfidReaderUtils.RfidReaderList;
        cbxRfidReaderList.SelectedItem = RfidReaderUtils.rfidReaderType;
    }

    private async void btnHome_Clicked(object sender, EventArgs e) {
      await Navigation.PushAsync(new NavigationPage(new HomePage()));
    }


    private void cbxDatabase_SelectedIndexChanged(object? sender, EventArgs e) {
        int idx = cbxDatabase.SelectedIndex;      
        if (idx < 0) { return; }
        
        // Only the key part of the chosen entry's text is stored, then saved as the default.
        HttpApiClient.databaseId = Tools.getKeyOfText(HttpApiClient.databaseList[idx]);
        HttpApiClient.saveDefaultValues();
    }

    private void cbxPrefixList_SelectedIndexChanged(object? sender, EventArgs e) {
        int newIdx = cbxPrefixList.SelectedIndex;
        if (newIdx < 0) { return; }
        
        int currentDefaultIdx = RfidTagPrefix.getIndexOfDefaultPrefix();
        // Picking the current default again changes nothing and returns early.
        if (currentDefaultIdx == newIdx) { return; }

        RfidTagPrefix previous = RfidTagPrefix.rfidPrefixList[currentDefaultIdx];
        previous.IsDefault = false;

        RfidTagPrefix newOne = RfidTagPrefix.rfidPrefixList[newIdx];
        newOne.IsDefault = true;
        RfidTagPrefix.changeDefaultPrefix(newOne);

        // The two entries are rebuilt from ToString so their shown text follows the changed
        // IsDefault flags.
        cbxPrefixList.Items[currentDefaultIdx] = previous.ToString();
        cbxPrefixList.Items[newIdx] = newOne.ToString();

    }

    private void cbxRfidReaderList_SelectedIndexChanged(object? sender, EventArgs e) {
        int idx = cbxRfidReaderList.SelectedIndex;
        if (idx < 0) { return; }
        RfidReaderUtils.rfidReaderType = RfidReaderUtils.RfidReaderList[idx];

        // Reader configuration is allowed for any reader type except "None".
        btnRfidConfig.IsEnabled = !"None".Equals(RfidReaderUtils.rfidReaderType);
        // The reader is created after the type is set, because it is built from the selected type.
        RfidReaderUtils.createSelectedReader();
        
    }

    private async void btnRfidConfig_Clicked(object sender, EventArgs e) {
        await Navigation.PushModalAsync(new SettingsRfidCipherlabPage());
    }
   

    private void btnResetDatabase_Clicked(object sender, EventArgs e) {
        TagDatabase.resetDatabase();
      
    }
}
