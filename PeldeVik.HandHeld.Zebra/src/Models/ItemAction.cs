/*
 * Lists the kinds of action that can be taken on an item, each with an explicit integer value.
 */
namespace PeldeVik.HandHeld.Zebra.Models {
    public enum ItemAction {
        /// <summary>
        /// Zero is the default value, so an unset ItemAction reads as Unknown.
        /// </summary>
        Unknown = 0,
        Move = 1,
        Dump = 2,
        Ship = 3,
        TransferReceive = 4,
        TransferShip = 5,
        StartShipping = 6,
        BinPack = 7,
        StartUnShip = 8,
        UnShip = 9,
        ReceiveBin = 10,
    }
}
