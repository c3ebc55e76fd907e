/*
 * Undo and adjustment actions, ordered like the WebServices TxnAction enum.
 */
namespace PeldeVik.HandHeld.Zebra.Models {

    public enum TxnAction {
        UndoMove,
        UnDump,
        AdjustAmount,
        UnShip,
        UnReceive,
        UnReceiveBin
    }

}
