/*
 * Code-behind for the bin card; its constructor builds the compiled XAML layout.
 */
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReceiveBinActionView 
	{
		public ReceiveBinActionView()
		{
			// Without this call the card stays empty and its bindings never attach.
			InitializeComponent();
		}
	}
}
