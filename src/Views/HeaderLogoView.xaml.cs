/*
 * Header view code-behind whose constructor only builds the XAML-declared layout.
 */
namespace Belbeza.Views;

public partial class HeaderLogoView : ContentView
{
	public HeaderLogoView()
	{
		InitializeComponent();
	}
}
