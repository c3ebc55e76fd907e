/*
 * Chooses the Xamarin.Forms data template for each history list entry. One selector picks a view
 * from the InformationRequest's Title and falls back to the default view for any other title. The
 * other picks a view from the first transaction option of a ScanAction.
 */
using System.Linq;
using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra.Models
{
    public class ItemActionHistoryTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultItemActionView { get; set; }
        public DataTemplate ShipItemActionView { get; set; }
        public DataTemplate ReceivedBinActionView { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be an InformationRequest; any other type makes this cast throw.
            switch (((InformationRequest)item).Title)
            {
                case "Shipped Qty":
                    return ShipItemActionView;
                case "Supplier Receipt":
                    return ReceivedBinActionView;
                default:
                    return DefaultItemActionView;
            }
        }
    }

    public class ItemActionHistoryCardTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ReceiveBinActionView { get; set; }
        public DataTemplate ScanActionView { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Only the first transaction option is checked, and only UnReceiveBin gets the
            // receive-bin view.
            if (((ScanAction)item).TxnOptions.FirstOrDefault() == TxnAction.UnReceiveBin)
                return ReceiveBinActionView;

            return ScanActionView;
        }
    }
}
