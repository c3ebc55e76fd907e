/*
 * Names the kinds of data a scan action can carry, such as quantities, locations, target ids, undo
 * payloads and a multi-item flag.
 */
namespace PeldeVik.HandHeld.Zebra.Models {

    public enum ScanActionDataItem {
        Quantity,
        OriginalLocation,
        Location,
        TransactionItemId,
        TargetId,
        SOProductLineId,
        UnDumpData,
        UnShipData,
        TransferProductId,
        IsMultiItem,
        ScanId,
        UnReceiveBin,
        TransferDetailId
    }

}
