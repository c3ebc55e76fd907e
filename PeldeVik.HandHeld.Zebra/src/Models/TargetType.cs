/*
 * Lists the kinds of target a scan can resolve to, from loads and locations to order lines, tags,
 * containers and products. Members take implicit values 0 to 17 in the same order as the
 * WebServices TargetType enum, so reordering either list breaks that match.
 */
namespace PeldeVik.HandHeld.Zebra.Models {

    public enum TargetType {
        Unknown,
        Load,
        Run,
        Location,
        PackingLine,
        SalesOrder,
        SalesOrderProductLine,
        TransferOrderShipment,
        TransferOrderReceipt,
        TransferOrderProductLineShipment,
        TransferOrderProductLineReceipt,
        Tag,
        MasterContainer,
        HybridTag,
        PurchaseOrder,
        PurchaseOrderReceipt,
        Product,
        SupplierReceipt
    }

}
