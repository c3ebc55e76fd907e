using LanvaTro.Common;
using SharedLib.Common.DataClient.Models;
using Xamarin.Forms;


namespace PeldeVik.HandHeld.Zebra.Models
{
    public class ItemActionHistoryCardTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ReceiveBinActionView { get; set; }

        public DataTemplate ScanActionView { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ItemActionHistoryDto)
            {
                switch (((ItemActionHistoryDto)item).EventType)
                {
                    case ActionTypes.ScanBin: return ScanActionView;
                    case ActionTypes.ReceiveBin: return ReceiveBinActionView;
                    default: return null;
                }
            }
            return null;
        }

    }
}
