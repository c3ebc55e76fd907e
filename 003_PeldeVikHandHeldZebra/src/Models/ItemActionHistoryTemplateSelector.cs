using LanvaTro.Common;
using SharedLib.Common.DataClient.Models;
using Xamarin.Forms;


namespace PeldeVik.HandHeld.Zebra.Models
{
    public class ItemActionHistoryTemplateSelector : DataTemplateSelector
    {

        public DataTemplate DefaultItemActionView { get; set; }
        public DataTemplate ReceivedBinActionView { get; set; }
        public DataTemplate ShipItemActionView { get; set; }
       
        public DataTemplate TableCellDataTemplate { get; set; }

     
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ItemActionHistoryDto)
            {
                switch (((ItemActionHistoryDto)item).EventType)
                {
                    case ActionTypes.ReceiveBin: return ReceivedBinActionView;
                    case ActionTypes.DispatchBox: return ShipItemActionView;
                    default: return DefaultItemActionView;
                }
            }
            return DefaultItemActionView;
        }
 
    }
}
