/*
 * Bundles a transaction action, its scan action and string parameters, plus an error flag and text
 * for reporting the outcome.
 */
using LanvaTro.Common.Models;
using PeldeVik.HandHeld.Zebra.Services;
using System.Linq;

namespace PeldeVik.HandHeld.Zebra.Models
{
    public class TxnActionContext
    {
        public TxnActionContext(TxnAction action, ScanAction scanAction, params SerializableKeyValuePair<string, string>[] inParameters)
        {
            TxnAction = action;
            ScanAction = scanAction;
            // ToList copies the params array into the pair list, so calling with no parameters
            // yields an empty list.
            Parameters = new SerializableDictionary<string, string>() { KeyValuePairs = inParameters.ToList() };
        }
        /// <summary>
        /// Leaves Parameters at its empty default and every other member unset.
        /// </summary>
        public TxnActionContext()
        {

        }
        public ScanAction ScanAction { get; set; }
        public TxnAction TxnAction { get; set; }
        public SerializableDictionary<string, string> Parameters { get; set; } = new SerializableDictionary<string, string>();
        public bool IsError { get; set; }
        public string ErrorText { get; set; }
    }
}
