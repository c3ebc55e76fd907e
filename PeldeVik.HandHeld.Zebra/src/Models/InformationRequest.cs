using LanvaTro.Common.Models;
using System.Collections.Generic;

namespace PeldeVik.HandHeld.Zebra.Models
{
    // Used to store user input requests (entering PO Number, Supplier, etc.)
    public class InformationRequest
    {
        public List<InformationRequestOption> Options { get; set; }
        public InformationRequestOption Selection { get; set; }
        public string Tag { get; set; }
        public string Title { get; set; } // Used to display the field that is being requested
        public string ResultText { get; set; }
    }

    // Used to populate information requests with optional available data
    public class InformationRequestOption
    {
        public string DisplayText { get; set; }                
        public string Key { get; set; }       
        public SerializableDictionary<string, string> Data { get; set; } = new SerializableDictionary<string, string>();        
    }
}
