/*
 * A modal page that shows one tag's bale number, description and status, with a title made from
 * baleTypeAndId. Both the close button and Android back pop it.
 */
using Belbeza.Models;

namespace Belbeza.Views
{
    public partial class CoreTagDetailsPage : ContentPage
    {
        private CoreTagData tagData;

        public CoreTagDetailsPage(CoreTagData tag)
        {
            this.InitializeComponent();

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
            // Returning true stops the default back handling, so only the modal pop happens.
            return true;
        }
    }
}
