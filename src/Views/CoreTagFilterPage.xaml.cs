/*
 * Keeps the core-tag filter settings in static fields that other pages read. init loads them from
 * Preferences, this modal page shows them in its controls, and Save writes them back. init needs
 * to run before the page is built, or the constructor shows the fields' default values. Saving
 * stores each setting in both its static field and the Preferences key init reads, then rebuilds
 * the core-tag list on CoreTagPage and closes the modal.
 */
using Microsoft.Maui.Storage;
using Belbeza.Utils;

namespace Belbeza.Views;

public partial class CoreTagFilterPage : ContentPage
{
    public static bool autoQueueMode;
    public static bool confirmQueueTag;
    public static bool confirmDeleteTag;
    public static string tagIdPattern;
    public static string prefixCode;
    public static int minimumCoreTags;
    public static int coreTagPageSize;

    public CoreTagFilterPage()
    {
        InitializeComponent();

        chkAutoQueue.IsToggled = autoQueueMode;
        chkConfirmQueue.IsToggled = confirmQueueTag;
        chkConfirmDelete.IsToggled = confirmDeleteTag;
        txtSearchTagId.Text = tagIdPattern;
        // Entry 0 is the all-prefixes choice, so each prefix sits one index after its place in
        // rfidPrefixList; a prefix at list index 2 shows at picker index 3.
        cbxPrefixList.Items.Clear();
        cbxPrefixList.Items.Add("(All prefixes)");
        if (Tools.isEmpty(prefixCode))
        {
            cbxPrefixList.SelectedIndex = 0;
        }
        for (int i = 0; i < RfidTagPrefix.rfidPrefixList.Count; i++)
        {
            RfidTagPrefix prefix = RfidTagPrefix.rfidPrefixList[i];
            cbxPrefixList.Items.Add(prefix.ToString());
            // If the stored code matches no prefix, this loop selects no entry.
            if (prefix.Code.Equals(prefixCode))
            {
                cbxPrefixList.SelectedIndex = i + 1;
            }
        }

        sldMinCoreTags.Value = minimumCoreTags;
        sldCoreTagPageSize.Value = coreTagPageSize;
    }

    /// <summary>
    /// Each setting is read from Preferences as a string and converted. The defaults apply when a
    /// key was never saved: confirm-delete on, minimum core tags 2 and page size 5.
    /// </summary>
    public static void init()
    {
        autoQueueMode = Tools.toBoolean(Preferences.Get("rfidCoreFilterAutoQueueMode", "false"));
        confirmQueueTag = Tools.toBoolean(Preferences.Get("rfidCoreFilterConfirmQueueTag", "false"));
        confirmDeleteTag = Tools.toBoolean(Preferences.Get("rfidCoreFilterConfirmDeleteTag", "true"));
        tagIdPattern = Preferences.Get("rfidCoreFilterTagId", "");
        prefixCode = Preferences.Get("rfidCoreFilterPrefixCode", "");
        minimumCoreTags = Tools.toInt(Preferences.Get("rfidCoreFilterMinCoreTags", "2"));
        coreTagPageSize = Tools.toInt(Preferences.Get("rfidCoreFilterCoreTagPageSize", "5"));
    }

    private async void btnSave_Clicked(object sender, EventArgs e)
    {
        autoQueueMode = chkAutoQueue.IsToggled;
        Preferences.Set("rfidCoreFilterAutoQueueMode", Tools.toString(autoQueueMode));
        confirmQueueTag = chkConfirmQueue.IsToggled;
        Preferences.Set("rfidCoreFilterConfirmQueueTag", Tools.toString(confirmQueueTag));
        confirmDeleteTag = chkConfirmDelete.IsToggled;
        Preferences.Set("rfidCoreFilterConfirmDeleteTag", Tools.toString(confirmDeleteTag));
        // Tag IDs are stored upper-cased, so "e2a" is saved as "E2A".
        tagIdPattern = Tools.trim(txtSearchTagId.Text);
        if (!Tools.isEmpty(tagIdPattern))
        {
            tagIdPattern = tagIdPattern.ToUpper();
        }
        Preferences.Set("rfidCoreFilterTagId", tagIdPattern);
        int index = cbxPrefixList.SelectedIndex;
        // Index 0 (all prefixes) or no selection saves an empty code; any other index undoes the
        // one-step offset the constructor added.
        if (index <= 0)
        {
            prefixCode = "";
        }
        else
        {
            prefixCode = RfidTagPrefix.rfidPrefixList[index - 1].Code;
        }
        Preferences.Set("rfidCoreFilterPrefixCode", prefixCode);
        minimumCoreTags = sldMinCoreTags.Value;
        Preferences.Set("rfidCoreFilterMinCoreTags", Tools.toString(minimumCoreTags));
        coreTagPageSize = sldCoreTagPageSize.Value;
        Preferences.Set("rfidCoreFilterCoreTagPageSize", Tools.toString(coreTagPageSize));

        // With auto-queue on, scanned tags are queued before the display list is regenerated
        // below.
        if (autoQueueMode)
        {
            CoreTagPage.viewModel.queueAllScannedTags();
        }

        // The extra-tag request count is reset before the display list is regenerated and the list
        // view refreshed.
        CoreTagPage.viewModel.totalExtraCoreTagRequested = 0;
        CoreTagPage.viewModel.generateDisplayTagDataList();
        CoreTagPage.refreshListView();

        await Navigation.PopModalAsync();
    }

    /// <summary>
    /// Clears the tags at once, whether or not Save is pressed later.
    /// </summary>
    private void btnClearTags_Clicked(object sender, EventArgs e)
    {
        CoreTagPage.viewModel.clear();
    }

    /// <summary>
    /// Closes the modal without saving. Returning true marks the back press as handled, so the
    /// default back action does not also run. The pop task is discarded, not awaited.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        _ = Navigation.PopModalAsync();
        return true;
    }
}
