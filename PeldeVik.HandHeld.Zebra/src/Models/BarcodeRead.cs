/*
 * Holds one scan's barcode type and value, both fixed once the constructor sets them.
 */
namespace PeldeVik.HandHeld.Zebra.Models
{
    public class BarcodeRead
    {
        public BarcodeRead(string barcodeType, string value)
        {
            Value = value;
            BarcodeType = barcodeType;
        }

        public string BarcodeType { get; private set; }
        public string Value { get; private set; }
    }

}
