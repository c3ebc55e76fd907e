/*
 * Describes one product line to ship or receive, with its identifiers and ordered and remaining
 * quantities; display-only members carry JsonIgnore so Json.NET skips them. Shipping is delegated:
 * ExecuteShip passes this line to the injected ShipFunc, so ShipFunc must be assigned before the
 * returned delegate is invoked.
 */
using LanvaTro.Common.Models;
using PeldeVik.HandHeld.Zebra.Services;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra.Models
{
    public class ShipToProductLine
    {
        /// <summary>
        /// A new delegate is built on each read and looks up ShipFunc only when invoked, so a
        /// ShipFunc set later is still used, while a null one throws at that point.
        /// </summary>
        public Func<Task> ExecuteShip => () => ShipFunc(this);
        public bool HasBeenShipped { get; set; }
        public string Id { get; set; }
        public string ShipToId { get; set; }
        public int LineNumber { get; set; }
        public decimal OrderedQty { get; set; }
        public string ParentProcessNumber { get; set; }
        public string ProductCode { get; set; }
        public TargetType ProductLineType { get; set; }
        public string ReceiverName { get; set; }
        public decimal RemainingQty { get; set; }
        public string SKU { get; set; }
        [JsonIgnore]
        public Func<ShipToProductLine, Task> ShipFunc { get; set; }
        /// <summary>
        /// A RemainingQty of exactly zero gives the light tint, the same case in which ShipAllowed
        /// is false; any other value, negative included, keeps the default color.
        /// </summary>
        [JsonIgnore]
        public Color DisplayBackColor => RemainingQty == 0 ? Color.FromHex("#ECF9E5") : Color.Default;
        [JsonIgnore]
        public bool ShipAllowed => RemainingQty != 0;
        [JsonIgnore]
        public string ShipActionText
        {
            get
            {
                // Only these four transfer-order target types get the transfer label; every other
                // type falls back to the sales-order label.
                if (ProductLineType == TargetType.TransferOrderProductLineShipment || ProductLineType == TargetType.TransferOrderShipment ||
                    ProductLineType == TargetType.TransferOrderProductLineReceipt || ProductLineType == TargetType.TransferOrderReceipt)
                    return "Transfer Order: ";
                else
                    return "Sales Order: ";
            }
        }
    }
}
