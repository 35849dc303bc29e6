/*
 * Shows one scanned tag's bale type and id, bale number, description and status on a modal page,
 * closed by its close button or the back button.
 */
using Belbeza.Models;

namespace Belbeza.Views;

public partial class ScanTagDetailsPage : ContentPage
{
    ScanTagData tagData;
    public ScanTagDetailsPage(ScanTagData tag)
    {
        InitializeComponent();
        tagData = tag;
        labTitle.Text = "Tag : " + tag.baleTypeAndId;
        labBaleNo.Text = tag.bd_no;
        labDescription.Text = tag.bh_descp;
        labStatus.Text = tag.StatusText;
    }
    private void bntClose_Clicked(object sender, EventArgs e)
    {
        Navigation.PopModalAsync();
    }


    protected override bool OnBackButtonPressed()
    {
        Navigation.PopModalAsync();
        // Returning true marks the back press as handled, so only the modal pop above runs.
        return true;
    }
}
