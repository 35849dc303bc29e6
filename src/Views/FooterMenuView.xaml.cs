/*
 * Footer view code-behind whose constructor loads the layout declared in its XAML.
 */
using Microsoft.Maui.Controls;

namespace Belbeza.Views;

public partial class FooterMenuView : ContentView
{
	public FooterMenuView()
	{
		InitializeComponent();
	}

    private void btnBaleScan_Clicked(object sender, EventArgs e)
    {

    }
}
